/*
 * Builds SQL for a field whose value is a whole record class, by delegating each column and join
 * to the record's own fields. The field spans as many columns as the record maps. A flat column
 * index is split into the owning field and that field's local index.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.SqlCreators
{
    internal sealed class ClassRecFieldCreator : IDmoFieldSqlCreator
    {
        private readonly DmoInfo mRecInfo;

        public ClassRecFieldCreator(DmoInfo recInfo)
        {
            // A null record info is rejected at construction.
            PCheck.IsNotNullA(recInfo, "recInfo");
            mRecInfo = recInfo;
        }

        #region IDmoFieldSqlCreator Members

        public int MappedColumns
        {
            get { return mRecInfo.MappedColumns; }
        }

        public Rallevex.EnterpriseServices.SqlDoms.ISqlDom BuildColumnExpression(JoinManager joinMan, JoinAlias alias, int index)
        {
            IDmoFieldInfo field;
            int fieldIndex; // localIndex of field 
            mRecInfo.SplitColumnIndex(index, out field, out fieldIndex);

            // 直接使用SqlCreator，避免TypeConverter被调用，导致FromDB的时候报错（此时DmoReader知道某个class是record）
            return field.FieldSqlCreator.BuildColumnExpression(joinMan, alias, fieldIndex);
        }

        public void BuildJoin(JoinManager joinMan, JoinAlias alias)
        {
            // Each inner field adds its joins on the same alias.
            foreach (IDmoFieldInfo field in mRecInfo.Fields)
            {
                field.FieldSqlCreator.BuildJoin(joinMan, alias);
            }
        }

        #endregion
    }
}
