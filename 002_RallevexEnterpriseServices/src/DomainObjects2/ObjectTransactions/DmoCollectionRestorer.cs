/*
 * Restorer for collections: Backup saves nothing, and Restore leaves the collection unchanged.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.ObjectTransactions
{
    internal sealed class DmoCollectionRestorer : IObjectRestorer
    {
        public object Backup(object obj)
        {
            return null;
        }

        public void Restore(object obj, object savedData)
        {
        }
    }
}
