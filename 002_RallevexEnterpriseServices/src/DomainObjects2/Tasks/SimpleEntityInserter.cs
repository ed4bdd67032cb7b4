/*
 * Inserts one object through DmoBroker; a null object is rejected when the task is created.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 利用了DmoBroker的逻辑
    internal sealed class SimpleEntityInserter : IDmoTask
    {
        private readonly object mDmo;
        public SimpleEntityInserter(object dmo)
        {
            PCheck.IsNotNullA(dmo, "dmo");
            mDmo = dmo;
        }

        public void Execute(IDmoSessionService session)
        {
            DmoBroker.Insert(session, mDmo);
        }
    }
}
