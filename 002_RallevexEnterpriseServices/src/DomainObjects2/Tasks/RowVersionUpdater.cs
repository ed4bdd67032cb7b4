/*
 * Wraps an update task for row-versioned objects. After the base update runs, it queues at lowest
 * priority a task that sets the object's in-memory version to one more than its current value, so
 * a version of 4 becomes 5.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class RowVersionUpdater : RowVersionTaskBase, IDmoTask
    {
        public RowVersionUpdater(IDmoTask updater, IDmoFieldInfo rowVersionField, object dmoObject)
            : base(updater, rowVersionField, dmoObject)
        {
        }
        public void Execute(IDmoSessionService session)
        {
            mBaseTask.Execute(session);

            int rowVersionValue = (int)mRowVersionField.GetValue(mDmoObject);
            // 乐观锁specs.mht的一个疏漏：如果有两个客户终，客户端A读取了对象，然后客户端A和B的值相同，客户端A修改该对象，
            // 客户端B删除该对象，那么RowVersion仍然增加。
            rowVersionValue++;

            // 更新Dmo对象在内存中的RowVersion属性，这样可以检测同一session对应的Dmo对象中的
            // 一个对象修改多次的情况。
            session.AddTask(new RowVersionPropertyUpdater(mRowVersionField, mDmoObject, rowVersionValue),
                TaskPriority.Lowest);
        }
    }
}
