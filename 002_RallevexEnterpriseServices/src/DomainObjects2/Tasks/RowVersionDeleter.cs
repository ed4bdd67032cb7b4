/*
 * Wraps a delete task with an optimistic-lock check. After the base delete runs, a count of zero
 * affected rows raises an OptimizerLockException.
 */
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 这个Task之所存在是为了：在删除完Dmo之后，修改Dmo对象的RowVersion值
    internal sealed class RowVersionDeleter : IDeleteTask
    {
        private readonly IDeleteTask mBaseDeleter;
        public RowVersionDeleter(IDeleteTask baseDeleter)
        {
            PCheck.IsNotNullA(baseDeleter, "baseDeleter");
            mBaseDeleter = baseDeleter;
        }

        public void Execute(IDmoSessionService session)
        {
            mBaseDeleter.Execute(session);
            // The count is read from the base task, so the base task must have run first. Zero
            // covers both a changed row and a row that is already gone.
            if(this.RowAffetcted == 0)
            {
                throw new OptimizerLockException("乐观锁定失败，数据库中的数据与待删除的数据版本不同。数据已经被修改或者删除");
            }
        }

        #region IDeleteTask 成员

        public object DmoObject
        {
            get { return mBaseDeleter.DmoObject; }
        }

        public int RowAffetcted
        {
            get { return mBaseDeleter.RowAffetcted; }
        }
        #endregion
    }
}
