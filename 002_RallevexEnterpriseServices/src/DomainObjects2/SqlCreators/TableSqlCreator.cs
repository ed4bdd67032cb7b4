/*
 * Creates parameterised SQL statements that load, insert, update and delete rows of one DMO class,
 * and fills their parameters. Each Create method builds a statement with one positional parameter
 * per chosen column. The matching Fill method writes values by position, so it must walk the
 * fields in the same order with the same flag test as its Create method. Values pass through each
 * field's type converter, and a null result becomes DBNull. DmoInfo is resolved on first use and
 * cached.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.SqlCreators
{
    using System;
    using System.Data;
    using System.Linq;
    using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
    using Rallevex.Utils;
    using Rallevex.Utils.Data;
    using Rallevex.Utils.TypeDescs;
    using DBNull = System.DBNull;

    internal class TableSqlCreator : IDmoSqlCreator
    {
        private readonly ITypeDesc mDmoClass;
        private DmoInfo mDmoInfo;

        public TableSqlCreator(ITypeDesc dmoClass)
        {
            PCheck.IsNotNullA(dmoClass, "dmoClass");

            mDmoClass = dmoClass;
        }

        /// <summary>
        /// Adds one equality on a parameter for each column in DmoInfo.Keys, in that order;
        /// FillLoad fills the parameters in the same order.
        /// </summary>
        public SqlExecutor CreateLoad(IMultiDbEnabled db)
        {
            DmoQuery query = new DmoQuery(mDmoClass.NeedDotNetType());
            foreach (IDmoFieldInfo col in DmoInfo.Keys)
            {
                query.Where.Conditions.Add(DQCondition.EQ(col.Name, new DQParameterExpression(col.TypeConverter.GetDBType())));
            }

            return query.NewBuild(db);
        }

        public virtual void FillLoad(IDmoIdentity id, SqlExecutor sql)
        {
            PCheck.IsNotNullA(id, "id");
            PCheck.IsNotNullA(sql, "sql");

            // index is the next parameter position; it is passed by ref so that each fill advances
            // it.
            int index = 0;
            foreach (IDmoFieldInfo col in DmoInfo.Keys)
                FillParamByCol(sql, ref index, col, id.Keys[col.Name]);
        }

        /// <summary>
        /// Fills the WHERE parameters of update and delete, picking fields by the AsKey flag in
        /// Fields order, the same test and order that AddIDConditions uses. It starts at the index
        /// it is given.
        /// </summary>
        private static void FillIDConditions(object dmoObject, DmoInfo dmoInfo, SqlExecutor sql, ref int index)
        {
            foreach (IDmoFieldInfo col in dmoInfo.Fields)
                if ((col.ActionFlags & DmoFieldActionFlags.AsKey) != 0)
                    FillParamByCol(sql, ref index, col, col.GetValue(dmoObject));
        }

        #region Insert
        /// <summary>
        /// Puts a parameter for each AsInsert field into the column list, in Fields order.
        /// </summary>
        public virtual SqlExecutor CreateInsert()
        {
            DQInsertDom insert = new DQInsertDom(DmoInfo);

            foreach (IDmoFieldInfo col in DmoInfo.Fields)
            {
                if ((col.ActionFlags & DmoFieldActionFlags.AsInsert) != 0)
                {
                    insert.Columns.Add(new DQUpdateColumn(col.Name, new DQParameterExpression(col.TypeConverter.GetDBType())));
                }
            }

            return DQuerySqlVisitor.Build(insert);
        }

        /// <summary>
        /// Uses the same AsInsert filter and order as CreateInsert, so parameter i receives the
        /// value of the i-th insert column.
        /// </summary>
        public virtual void FillInsert(object dmo, SqlExecutor sql)
        {
            PCheck.IsNotNullA(dmo, "dmo");
            PCheck.IsNotNullA(sql, "sql");

            int index = 0;
            foreach (IDmoFieldInfo col in DmoInfo.Fields)
                if ((col.ActionFlags & DmoFieldActionFlags.AsInsert) != 0)
                    FillParamByCol(sql, ref index, col, col.GetValue(dmo));
        }

        protected DmoInfo DmoInfo
        {
            get
            {
                // Looked up once per creator and reused by every statement.
                if (mDmoInfo == null)
                    mDmoInfo = DmoInfo.Get(mDmoClass);
                return mDmoInfo;
            }
        }

        #endregion

        #region Delete
        /// <summary>
        /// The WHERE clause holds only the key equalities, so FillDelete fills nothing but key
        /// values.
        /// </summary>
        public virtual SqlExecutor CreateDelete()
        {
            DQDeleteDom del = new DQDeleteDom(DmoInfo.DmoClass.NeedDotNetType());

            AddIDConditions(del.Where);

            return DQuerySqlVisitor.Build(del);
        }

        public virtual void FillDelete(object dmo, SqlExecutor sql)
        {
            PCheck.IsNotNullA(dmo, "dmo");
            PCheck.IsNotNullA(sql, "sql");

            int index = 0;
            FillIDConditions(dmo, DmoInfo, sql, ref index);
        }

        /// <summary>
        /// Reuses FillLoad, so the parameters follow DmoInfo.Keys order and take their values from
        /// the identity rather than from an object.
        /// </summary>
        public virtual void FillDeleteById(IDmoIdentity id, SqlExecutor sql)
        {
            FillLoad(id, sql);
        }
        #endregion

        #region Update
        private static void FillParamByCol(SqlExecutor sql, ref int index, IDmoFieldInfo field, object value)
        {
            // Writes one parameter and then advances index. A null from the converter is sent as
            // DBNull.Value; for example, a null value at index 2 sets sql[2] to DBNull and leaves
            // index at 3.
            sql[index++] = field.TypeConverter.ToDB(value) ?? DBNull.Value;
        }

        public virtual SqlExecutor CreateUpdate()
        {
            DQUpdateDom update = new DQUpdateDom(DmoInfo.DmoClass.NeedDotNetType());

            foreach (IDmoFieldInfo col in DmoInfo.Fields)
            {
                if ((col.ActionFlags & DmoFieldActionFlags.AsUpdate) != 0)
                {
                    // A rowVersion column gets no parameter: it is set to itself plus 1, so the
                    // database performs the increment.
                    IDQExpression value = (col.Kind == DmoFieldKind.rowVersion) ? DQExpression.Add(DQExpression.Field(col.Name), DQExpression.ConstValue(1)) : new DQParameterExpression(col.TypeConverter.GetDBType()) as IDQExpression;
                    update.Columns.Add(new DQUpdateColumn(col.Name, value));
                }
            }

            // The key conditions come after the SET columns, so their parameters are numbered
            // after every update parameter.
            AddIDConditions(update.Where);

            return DQuerySqlVisitor.Build(update);
        }

        private void AddIDConditions(DQConditionedDom where)
        {
            foreach (IDmoFieldInfo col in DmoInfo.Fields)
            {
                if ((col.ActionFlags & DmoFieldActionFlags.AsKey) != 0)
                {
                    where.Conditions.Add(DQCondition.EQ(col.Name, new DQParameterExpression(col.TypeConverter.GetDBType())));
                }
            }
        }

        public virtual void FillUpdate(object dmoObject, SqlExecutor sql)
        {
            PCheck.IsNotNullA(dmoObject, "dmoObject");
            PCheck.IsNotNullA(sql, "sql");

            DmoInfo dmoInfo = DmoInfo;
            int index = 0;
            foreach (IDmoFieldInfo col in dmoInfo.Fields)
            {
                if ((col.ActionFlags & DmoFieldActionFlags.AsUpdate) != 0)
                {
                    // Skips rowVersion because CreateUpdate gave it no parameter; filling it would
                    // shift every later value by one. With fields A, V (rowVersion), B and key K,
                    // the parameters are 0=A, 1=B, 2=K.
                    if (col.Kind != DmoFieldKind.rowVersion)
                        FillParamByCol(sql, ref index, col, col.GetValue(dmoObject));
                }
            }

            FillIDConditions(dmoObject, dmoInfo, sql, ref index);
        }
        #endregion
    }
}
