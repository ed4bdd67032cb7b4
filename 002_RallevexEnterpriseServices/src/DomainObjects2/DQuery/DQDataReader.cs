/*
 * Reads the rows of a DQueryDom through the reader held by DmoReaderBase and converts each column
 * value to the type its select expression reports. BeforeQuery lets filter expressions prepare
 * against the query and session. Read advances the underlying reader and, when SupportLength is
 * false, stops after Range.Length rows on its own. The indexer maps database nulls, converts and
 * filters one value at a time, and it uses the same index for the reader and for mQuery.Columns,
 * so both must list the columns in the same order.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    using System;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using Rallevex.Utils;
    using Rallevex.Utils.Collections;
    using PCheck = Rallevex.Utils.PCheck;
    using Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters;
    using Rallevex.Utils.TypeDescs;

    //-------------------
    internal sealed class DQDataReader : DmoReaderBase<DQueryDom>, IDQDataReader
    {
        /// <summary>
        /// Starts at -1, so the first successful Read makes it 0. With Range.Length 2, the third
        /// Read raises it to 2 and returns false, so two rows are returned.
        /// </summary>
        private int mRows = -1;

        public DQDataReader(IDmoSessionService session, DQueryDom dquery) : base(session, dquery)
        {
        }

        protected override void BeforeQuery()
        {
            // 让过滤器表达式完成准备工作
            foreach (IDQSelectColumn column in mQuery.Columns)
            {
                // Only select columns whose expression is an IFilterDQExpression are prepared;
                // other columns are skipped.
                IFilterDQExpression filter = column.Expression as IFilterDQExpression;
                if (filter != null)
                {
                    filter.Prepare(mQuery, mSession);
                }
            }
        }


        public int FieldCount 
        {
            get {
                // Counted from the query's column list, not from the database reader.
                return mQuery.Columns.Count;
            }
        }

        /// <summary>
        /// 递增记录
        /// </summary>
        public bool Read()
        {
            if (!mReader.Read())
            {
                return false;
            }

            // When SupportLength is true, no counting is done here and every row the underlying
            // reader returns is passed on.
            if (!SupportLength)
            {
                if ((++mRows) == mQuery.Range.Length)
                    return false;
            }

            return true;
        }

        public int RecordsAffected 
        {
            get { return mReader.RecordsAffected; }
        }

        /// <summary>
        /// 获取当前行的字段，将NULL值转换为指定的 <see cref="IDmoTypeConverter.NullValue"/>
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031",
            Justification = "不符合实际，此处不应该捕获多个指定的异常")]
        public object this[int index] {
            get {
                // DBNull becomes null first, so the null check and the converters below see a
                // single form of null.
                object value = DmoHelper.MapDBNullToNull(mReader[index]);
                if (value == null) {
                    IWithDFField dq = mQuery.Columns[index].Expression 
                        as IWithDFField;
                    // A column with its own NullValue returns it at once, skipping both conversion
                    // and FilterValue.
                    if (dq != null && dq.NullValue != null) {
                        return dq.NullValue;
                    }
                }

                IDQExpression queryExpr = mQuery.Columns[index].Expression;

                Type expectType = queryExpr.ExpressionType;

                IDmoTypeConverter dmoTypeConverter;
                if (expectType == null) {
                    dmoTypeConverter = DirectTypeConverter.Default;
                }
                else {
                    // The type is made nullable so a null value can pass through the converter.
                    expectType = ReflectionUtil.MakeNullableType(expectType);
                    dmoTypeConverter = BaseDmoTypeConverters.Get(TypeDesc.Get(expectType));
                }
                object result;
                try {
                    result = dmoTypeConverter.FromDB(value);
                }
                catch (FormatException ex) {
                    // Only FormatException is wrapped, with the column name, the expected type and
                    // the database type name added; other exceptions pass through unchanged.
                    throw new RallevexLibException(ex, 
                        "无法转换列 {0} 的数据类型，列类型 {1}，数据库类型 {2}", 
                            mQuery.Columns[index].Name, 
                            expectType,
                            mReader.GetDataTypeName(index));
                }
                
                // Filter expressions post-process the converted value, including a null that had
                // no NullValue.
                IFilterDQExpression filter = queryExpr as IFilterDQExpression;
                return filter != null ? filter.FilterValue(result) : result;
            }
        }

        public void Dispose()
        {
            DoDispose();
        }

        public DQueryDom DQuery {
            get { return mQuery; }
        }
    }
    //-------------------
}
//-----------
// EOF
