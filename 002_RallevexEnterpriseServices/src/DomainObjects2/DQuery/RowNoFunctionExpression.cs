/*
 * Supplies a row-number column that is computed on the client rather than in SQL. Build emits no
 * SQL and the converter maps zero columns, so each FromDB call just advances a counter. Calls must
 * come in this order: ResolveJoin creates the converter, Prepare seeds it from the query range
 * offset, and then rows are read.
 */
using System;
using Rallevex.Utils.TypeDescs;
using System.Data;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.BaseDefs;
using Rallevex.EnterpriseServices.DataForm;


namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    internal sealed class RowNoFunctionExpression : IFilterDQExpression
    {
        [NonSerialized]
        private RowNoTypeConverter mTypeConverter;

        #region IDQValueExpression Members

        public void ResolveJoin(JoinManager joinMan)
        {
            mTypeConverter = new RowNoTypeConverter();
        }

        public IDmoTypeConverter TypeConverter
        {
            get { return mTypeConverter; }
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return EmptySqlDom.Default;
        }

        public IDFFieldCore DFField
        {
            get { return null; }
        }


        #endregion

        #region ICloneable Members

        public object Clone()
        {
            return this;
        }

        #endregion

        #region IFilterDQExpression Members

        public void Prepare(DQueryDom dquery, IDmoSessionService session)
        {
            // For example, with an offset of 20 the first row read is numbered 21, because FromDB
            // pre-increments.
            mTypeConverter.LastNo = dquery.Range.Offset;
        }

        public void FilterSkippedRows(IDmoSessionService session, IDataRecord record, int startFieldIndex)
        {
        }

        #endregion

        #region IDQExpression Members


        /// <summary>
        /// This always throws, so a query that holds this expression cannot be hashed.
        /// </summary>
        public void AppendQueryHash(DQueryDomHash hash)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    internal sealed class RowNoTypeConverter : IDmoTypeConverter
    {
        /// <summary>
        /// Set by Prepare and incremented by each FromDB call.
        /// </summary>
        public long LastNo;

        #region IDmoTypeConverter Members

        public ITypeDesc Type
        {
            get { return TypeDesc.Get(typeof(long)); }
        }

        public object Backup(object value)
        {
            // Nothing is backed up, and IsModified always reports false, so row numbers never
            // count as changes.
            return null;
        }

        public object Restore(object backupData)
        {
            throw new NotSupportedException();
        }

        public object FromDB(IDmoSessionService session, IDataRecord record, int startIndex, object owner)
        {
            return ++LastNo;
        }

        public MetaType GetDBType(int index)
        {
            throw new RallevexLibException("Internal error: e758f562-d43e-4ba1-8123-6430dbf77092");
        }

        public bool IsModified(object value, object backupData)
        {
            return false;
        }

        /// <summary>
        /// The value is never written back, and both ToDB and GetDBType throw.
        /// </summary>
        public object ToDB(int index, object value)
        {
            throw new RallevexLibException("Internal error: 095edfeb-0ab0-4fe7-94cc-2326a242e393");
        }

        public int MappedColumns
        {
            get { return 0; }
        }

        #endregion
    }
}
