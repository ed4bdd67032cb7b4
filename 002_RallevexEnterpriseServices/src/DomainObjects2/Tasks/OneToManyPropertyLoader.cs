/*
 * Fills an owner's one-to-many list from the database. Execute builds a query over the detail
 * class whose WHERE clause matches each join pair's right property against the owner's current
 * value of the left property. It sorts by the field's sort property when one is set. Each returned
 * object is added to the list as a loaded item.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    internal sealed class OneToManyPropertyLoader : IDmoTask
    {
        private readonly object mOwner;
        private readonly DmoInfo mDmoInfo;
        private readonly OneToManyFieldInfo mField;

        public OneToManyPropertyLoader(object owner, DmoInfo dmoInfo, OneToManyFieldInfo dmoField)
        {
            PCheck.IsNotNullA(owner, "owner");
            PCheck.IsNotNullA(dmoInfo, "dmoInfo");
            PCheck.IsNotNullA(dmoField, "dmoField");
            mOwner = owner;
            mDmoInfo = dmoInfo;
            mField = dmoField;
        }

        #region IDmoTask 成员
        public void Execute(IDmoSessionService session)
        {
            // SD60: DataObject.EnumDetails. 192行
            // 该方法在进行类似下面这样的操作的时候会被调用：
            // foreach (EmployeePayrolls payrolls in employee.Payrolls) 

            JoinAlias detailAlias = new JoinAlias(mField.DetailInfo);

            // The detail alias is the query's only table, and every condition refers to it.
            DQueryDom newQueryDom = new DQueryDom(detailAlias);
            // The query selects whole detail objects, so column 0 of each row is the object
            // itself.
            newQueryDom.Columns.Add(DQSelectColumn.DmoClass(detailAlias));

            // where
            DQConditionedDom where = newQueryDom.Where;
            foreach (JoinCondition joinAttr in mField.JoinConditions)
            {
                IDmoFieldInfo leftField = mDmoInfo.Fields[joinAttr.LeftProp];
                // The owner's value is read at this moment. For a pair Order.Id to Line.OrderId
                // with an Id of 7, this adds Line.OrderId = 7.
                object leftValue = leftField.GetValue(mOwner);

                where.Conditions.Add(DQCondition.EQ(detailAlias, joinAttr.RightProp, leftValue));
            }

            // A null or empty sort property adds no ORDER BY.
            if (!string.IsNullOrEmpty(mField.SortProperty))
            {
                newQueryDom.OrderBy.Expressions.Add(DQOrderByExpression.Create(mField.SortProperty, mField.IsDesc));
            }

            // Loaded rows are appended to the existing list object; items already in it are not
            // removed here.
            IDmoList list = mField.GetValue(mOwner);
            // The using block disposes the reader even if AddLoaded throws.
            using (DQDataReader dr = new DQDataReader(session, newQueryDom))
            {
                while (dr.Read())
                {
                    list.AddLoaded(dr[0]);
                }
            }
        }
        #endregion
    }
}
