/*
 * Updates one object through DmoBroker; a null object is rejected when the task is created, not
 * when it runs.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 利用了DmoBroker的逻辑
    internal sealed class SimpleEntityUpdater : IDmoTask
    {
        private readonly object mDmoObject;
        public SimpleEntityUpdater(object dmoObject)
        {
            PCheck.IsNotNullA(dmoObject, "dmoObject");
            mDmoObject = dmoObject;
        }

        public void Execute(IDmoSessionService session)
        {
            DmoBroker.Update(session, mDmoObject);
        }
    }
}
