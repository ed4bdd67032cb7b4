/*
 * Reads the rows of a DQuery result, yielding one converted object per select column. The
 * constructor builds and runs the SQL, prepares each column, and takes the session transaction's
 * lock. That lock is held until Dispose closes the reader; if construction fails, both are
 * released before the exception is rethrown. When the DBMS lacks offset or length support, the
 * offset is applied by reading and discarding rows, and the length by counting rows in Read. Since
 * one select column can span several physical columns, each column's first reader index is
 * computed once up front.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    internal abstract class DQDataReaderBase : IDQDataReader
    {
        #region 字段, 属性

        private readonly IDmoSessionService mSession;
        private readonly DQueryDom mDQuery;
        private readonly IDataReader mReader;
        /// <summary>
        /// Session handed to each type converter when a value is read through the indexer.
        /// </summary>
        protected IDmoSessionService mInterSession;
        /// <summary>
        /// First physical reader column of each select column, aligned with mDQuery.Columns.
        /// </summary>
        private readonly int[] mFieldStartIndexs;
        private readonly SqlFeatures mSqlFeatures;

        private SqlFeatures SqlFeatures
        {
            get { return mSqlFeatures; }
        }

        #endregion


        protected DQDataReaderBase(IDmoSessionService session, DQueryDom dquery)
        {
            PCheck.IsNotNullA(session, "session");
            PCheck.IsNotNullA(dquery, "dquery");

            //
            // 接受参数，初始化
            //
            this.mSession = session;
            this.mDQuery = dquery;
            // Feature flags for this session's DBMS; they decide whether offset and length are
            // left to SQL or handled here.
            this.mSqlFeatures = DbFactory.GetSqlFeatures(session);

            // 构造并执行查询对象
            ISqlDom sql = mDQuery.Build(session);
            SqlExecutor executor = SqlDom.Build(sql, session);

            // 让查询列属性对象生成相应的准备信息(如存储聚合的分组列信息等)
            foreach (IDQSelectColumn cexpr in mDQuery.Columns)
                cexpr.Prepare(mDQuery, session);

            //
            // 执行查询
            //

            // 该读取行为很可能需要独占使用数据库连接, 加锁
            session.Transaction.Lock();
            // On success the lock stays held and Dispose releases it; the catch block is the only
            // release path when construction fails.
            try
            {
                // The start indexes must exist before SkipRows, which passes them to each column's
                // FilterSkippedRows.
                mReader = executor.ExecuteReader(session.Transaction.SqlUtil);

                // 计算每个属性的第一个列的下标位置；而不是每次循环时都会用到
                mFieldStartIndexs = InitFieldStartIndexs(mDQuery.Columns);
                //
                // 跳过指定的行数，SkipRows()会处理它是否已经到了最后，不过此时mDQuery.Range.Offset
                // 一般会比实际影响的行数要高, 但由于SQL Server没有提供获取该语句所影响的sys.ROWCOUNT
                // 属性的方式，有没有别的办法呢？
                //
                if (!SupportOffset)
                    SkipRows();
            }
            catch
            {
                if (mReader != null)
                    mReader.Dispose();
                session.Transaction.UnLock();
                throw;
            }
        }

        private bool SupportOffset
        {
            get { return (SqlFeatures & SqlFeatures.SupportOffset) != 0; }
        }

        private bool SupportLength
        {
            get { return (SqlFeatures & SqlFeatures.SupportLength) != 0; }
        }

        /// <summary>
        /// Running sum of mapped columns: select columns mapping 1, 3 and 2 physical columns get
        /// start indexes 0, 1 and 4.
        /// </summary>
        private static int[] InitFieldStartIndexs(IList<IDQSelectColumn> cols)
        {
            int[] startIndexs = new int[cols.Count];
            for (int iPos = 0, nowIndex = 0; iPos < startIndexs.Length; iPos++)
            {
                startIndexs[iPos] = nowIndex;
                nowIndex += MappedColumns(cols[iPos].Expression);
            }

            return startIndexs;
        }

        // 直接根据数据库中的记录数，丢弃一些开头的记录(当DbmsType.SupportOffset == false)
        private void SkipRows()
        {
            // Reads at most Offset rows and stops early at the end of data. Each discarded row is
            // still offered to every column so it can account for it.
            for (int i = 0; i < mDQuery.Range.Offset; i++)
            {
                // 如果不它是当前资源的最后一行
                if (!mReader.Read())
                    return;

                // 对当前记录的每一列各自进行跳过记录的处理
                for (int colIndex = 0; colIndex < mDQuery.Columns.Count; colIndex++)
                {
                    IDQSelectColumn cexpr = mDQuery.Columns[colIndex];
                    cexpr.FilterSkippedRows(mSession, mReader, mFieldStartIndexs[colIndex]);
                }
            }
        }

        #region IDQDataReader

        public int FieldCount
        {
            get { return mDQuery.Columns.Count; }
        }

        /// <summary>
        /// Starts at -1 so the first successful Read makes it 0.
        /// </summary>
        private int mRows = -1;

        /// <summary>
        /// With Length 2: first Read gives mRows 0 (true), second gives 1 (true), third gives 2 and
        /// returns false, so exactly Length rows come through; Length 0 yields none.
        /// </summary>
        public bool Read()
        {
            if (!mReader.Read())
                return false;

            //
            // 如果不支持记录数查询，则另外跟踪已经读取的记录数
            //
            if (!SupportLength)
            {
                if (++mRows == mDQuery.Range.Length)
                    return false;
            }

            return true;
        }

        public int RecordsAffected
        {
            get { return mReader.RecordsAffected; }
        }

        /// <summary>
        /// Converts from the column's first physical index onward with a null owner; asserts the
        /// underlying reader is still open.
        /// </summary>
        public virtual object this[int index]
        {
            get
            {
                PCheck.IsTrue(!mReader.IsClosed, "查询结果尚未打开或者已经关(DQDataReader)");

                IDQSelectColumn cexpr = mDQuery.Columns[index];
                return cexpr.Expression.TypeConverter.FromDB(mInterSession, mReader,
                                                             mFieldStartIndexs[index], null);
            }
        }

        /// <summary>
        /// Releases both the reader and the transaction lock taken in the constructor.
        /// </summary>
        public virtual void Dispose()
        {
            mReader.Dispose();
            mSession.Transaction.UnLock();
        }

        #endregion

        public DQueryDom DQuery
        {
            get { return mDQuery; }
        }

        /// <summary>
        /// Number of physical columns a select expression occupies in the reader.
        /// </summary>
        private static int MappedColumns(IDQValueExpression expr)
        {
            return expr.TypeConverter.MappedColumns;
        }
    }
}
