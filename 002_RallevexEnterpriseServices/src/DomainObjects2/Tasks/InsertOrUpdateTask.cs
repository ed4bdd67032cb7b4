/*
 * Two upsert tasks that try one operation and fall back to the other. InsertOrUpdateTask inserts,
 * and switches to an update only on a unique-key violation. UpdateOrInsertTask updates, and
 * switches to an insert when the update throws OptimizerLockException.
 */
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class InsertOrUpdateTask: IDmoTask
    {
        private readonly object mDmoObject;

        public InsertOrUpdateTask(object dmoObject)
        {
            mDmoObject = dmoObject;
        }

        #region IDmoTask Members

        public void Execute(IDmoSessionService session)
        {
            try
            {
                DmoInfo.Get(mDmoObject).CreateInserter(mDmoObject).Execute(session);
            }
            catch(Rallevex.Utils.Data.SqlUtilException ex)
            {
                // Any other database error, and any exception that is not a SqlUtilException,
                // propagates unchanged.
                if (ex.DbError == SqlUtilError.UniqueViolation)
                {
                    DmoInfo.Get(mDmoObject).CreateUpdater(mDmoObject).Execute(session);
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion
    }
    
    internal sealed class UpdateOrInsertTask : IDmoTask
    {
        private readonly object mDmoObject;

        public UpdateOrInsertTask(object dmoObject)
        {
            mDmoObject = dmoObject;
        }

        #region IDmoTask Members

        public void Execute(IDmoSessionService session)
        {
            try
            {
                // Other exception types from the update propagate.
                DmoInfo.Get(mDmoObject).CreateUpdater(mDmoObject).Execute(session);
            }
            catch(OptimizerLockException)
            {
                // A failure in the fallback insert is not caught here.
                DmoInfo.Get(mDmoObject).CreateInserter(mDmoObject).Execute(session);
            }
        }
        #endregion
    }
}
