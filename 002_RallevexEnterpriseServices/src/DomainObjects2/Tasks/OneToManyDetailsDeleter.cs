/*
 * Deletes, in one DELETE statement, the detail rows of one list field that belong to an owner.
 * Execute builds the WHERE clause from the field's join pairs, with the owner's values as
 * constants, and runs it in the session's transaction. It then queues a follow-up task on the
 * owner's list.
 */
using Rallevex.Utils;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class OneToManyDetailsDeleter : IDmoTask
    {
        #region 字段
        private readonly OneToManyFieldInfo mField;
        private readonly DmoInfo mDmoInfo;
        private readonly DmoInfo mDetailInfo;
        private readonly object mOwner;
        #endregion // 字段

        // 注意是DmoInfo而不是detailField，因为每次要delete都要
        // 做一次重新分析
        public OneToManyDetailsDeleter(OneToManyFieldInfo field, DmoInfo detailType, object owner)
        {
            mField = field;
            // The owner's metadata is looked up from the owner object itself rather than passed
            // in.
            mDmoInfo = DmoInfo.Get(owner);
            mDetailInfo = detailType;
            mOwner = owner;
        }

        public void Execute(IDmoSessionService session)
        {
            PCheck.IsNotNullA(session, "session");

            DeleteDom deleteDom = new DeleteDom(mDetailInfo.MappedDBObject);
            foreach (JoinCondition joinAttr in mField.JoinConditions)
            {
                IDmoFieldInfo leftField = mDmoInfo.Fields[joinAttr.LeftProp];
                IDmoFieldInfo rightField = mDetailInfo.Fields[joinAttr.RightProp];
                PCheck.Assert(leftField.MappedColumns == rightField.MappedColumns, "建立Join关系的两个属性的对应的字段数必须相等");

                // The owner's value is read once per pair and converted per column. A pair whose
                // field maps to two columns adds two equalities, one for index 0 and one for index
                // 1.
                object propValue = leftField.GetValue(mOwner);
                for (int i = 0; i < leftField.MappedColumns; ++i)
                {
                    // The column is built with the empty join manager and empty alias, so no table
                    // alias or join is involved.
                    ISqlDom column = rightField.FieldSqlCreator.BuildColumnExpression(JoinManager.Empty, JoinAlias.Empty, i);

                    ISqlDom paramExpr = new ConstExpression(leftField.TypeConverter.ToDB(i, propValue));

                    // Each equality is appended to the same WHERE condition list of the delete.
                    deleteDom.Where.Conditions.Add(SqlCondition.EQ(column, paramExpr));
                }

            }

            SqlExecutor deleter = SqlDoms.SqlDom.Build(deleteDom, session);
            deleter.ExecuteNonQuery(session.Transaction.SqlUtil);
            // Queued only after the delete has run, and given the owner's in-memory list.
            session.AddTask(new OneToManyDetailsAfterCommit(mField.GetValue(mOwner)));
        }
    }
}
