/*
 * Deletes one object through DmoBroker and keeps the affected-row count it returns, which wrappers
 * such as RowVersionDeleter read after Execute.
 */
using Rallevex.Utils;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 利用了DmoBroker的逻辑
    internal sealed class SimpleEntityDeleter : IDeleteTask
    {
        private readonly object mDmoObject;

        // Delete一个Dmo后对应的数据库中的行会被标记删除，这个mRowAffectd就是标记的行的个数
        private int mRowAffected;

        public SimpleEntityDeleter(object dmoObject)
        {
            PCheck.IsNotNullA(dmoObject, "dmoObject");
            mDmoObject = dmoObject;

            // -1 means not yet executed. The RowAffetcted getter asserts against it, so reading
            // the count before Execute fails.
            mRowAffected = -1;
        }

        public void Execute(IDmoSessionService session)
        {
            mRowAffected = DmoBroker.Delete(session, mDmoObject);
        }

        #region IDeleteTask 成员

        public object DmoObject
        {
            get { return mDmoObject; }
        }

        public int RowAffetcted
        {
            get
            {
                PCheck.Assert(mRowAffected != -1, "必须等到Task.Execute()方法执行后，才能访问RowAffected属性");
                return mRowAffected;
            }
        }
        #endregion
    }
}
