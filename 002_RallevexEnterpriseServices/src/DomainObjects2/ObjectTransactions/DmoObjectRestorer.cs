namespace Rallevex.EnterpriseServices.DomainObjects2.ObjectTransactions
{
    /// <summary>
    /// Backs up and restores an object's field state through its DmoInfo.
    /// </summary>
    internal sealed class DmoObjectRestorer : IObjectRestorer
    {
        #region IObjectRestorer 成员

        public object Backup(object obj)
        {
            return DmoInfo.Get(obj).Backup(obj);
        }

        /// <summary>
        /// Restores in place; savedData must come from Backup of an object of the same class.
        /// </summary>
        public void Restore(object obj, object savedData)
        {
            DmoInfo.Get(obj).Restore(obj, savedData);
        }

        #endregion
    }
}
