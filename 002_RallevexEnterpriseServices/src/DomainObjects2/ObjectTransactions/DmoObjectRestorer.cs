#region Using Directives

using Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters;

#endregion

namespace Rallevex.EnterpriseServices.DomainObjects2.ObjectTransactions
{
    /// <summary>
    /// Backs up and restores an object's field state through its class converter.
    /// </summary>
    internal sealed class DmoObjectRestorer : IObjectRestorer
    {
        #region IObjectRestorer 成员

        public object Backup(object obj)
        {
            return DmoInfo.Get(obj).TypeConverter.Backup(obj);
        }

        /// <summary>
        /// Restoring in place needs the converter to be a SimpleEntityDmoTypeConverter; any other
        /// type fails the cast.
        /// </summary>
        public void Restore(object obj, object savedData)
        {
            ((SimpleEntityDmoTypeConverter)DmoInfo.Get(obj).TypeConverter).RestoreByRef(obj, savedData);
        }

        #endregion
    }
}
