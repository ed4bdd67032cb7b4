/*
 * Deletes an object that owns one-to-many lists. The base delete runs first. Then, for each list
 * field, a task is queued on the session that deletes the detail rows matching the owner's join
 * values. Details that own lists of their own are visited first through their own deleters' detail
 * step, so their deeper levels are queued before the current level.
 */
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class OneToManyDeleter : IDeleteTask
    {
        #region 字段
        private readonly IDeleteTask mBaseDeleter;
        private readonly DmoInfo mDmoInfo;
        private readonly object mDmoObject;
        #endregion // 字段

        #region 构造函数
        public OneToManyDeleter(IDeleteTask baseDeleter, DmoInfo dmoInfo, object dmoObject)
        {
            mBaseDeleter = baseDeleter;
            mDmoInfo = dmoInfo;
            mDmoObject = dmoObject;
        }
        #endregion // 构造函数

        public void Execute(IDmoSessionService session)
        {
            PCheck.IsNotNullA(session, "session");
            // The owner's row is deleted now; the detail deletes are only queued on the session
            // here.
            mBaseDeleter.Execute(session);
            DeleteDetails(session);
        }

        private void DeleteDetails(IDmoSessionService session)
        {
            foreach (OneToManyFieldInfo field in mDmoInfo.OneToManyFields)
            {
                DmoInfo detailInfo = field.DetailInfo;
                // Detail classes without lists of their own are skipped, as they have no nested
                // details to queue.
                if(!EnumerableUtil.EIsEmpty(detailInfo.OneToManyFields))
                {
                    // The cast expects a class with list fields to create a OneToManyDeleter. Only
                    // its detail step runs; the detail's own row is removed by this level's bulk
                    // delete.
                    foreach (object detail in field.GetValue(mDmoObject))
                    {
                        ((OneToManyDeleter)detailInfo.CreateDeleter(detail)).DeleteDetails(session);
                    }
                }

                session.AddTask(new OneToManyDetailsDeleter(field, detailInfo, mDmoObject));
            }
        }

        #region IDeleteTask 成员
        /// <summary>
        /// Reports the base delete's count, so detail rows removed by the queued tasks are not
        /// included.
        /// </summary>
        public int RowAffetcted
        {
            get { return mBaseDeleter.RowAffetcted; }
        }
        #endregion
    }
}
