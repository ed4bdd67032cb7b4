/*
 * Deletes an object by its identity through DmoBroker; the affected-row count is not kept.
 */
using Rallevex.Utils;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 利用了DmoBroker的逻辑
    internal sealed class SimpleEntityDeleterByID : IDmoTask
    {
        private readonly IDmoIdentity mID;
        public SimpleEntityDeleterByID(IDmoIdentity id)
        {
            mID = id;
        }

        public void Execute(IDmoSessionService session)
        {
            DmoBroker.Delete(session, mID);
        }
    }
}
