/*
 * Runs the DQueryDom held in LoadArguments and sends its rows either into a new DFDataTable (Fill,
 * PagedFill) or straight to an Excel or CSV writer (SaveXls, SaveCsv). Each public entry calls
 * BeforeExec first and AfterExec in a finally, which open and close a session when none was
 * supplied. All of them share the callback-driven doFill. It streams the reader through onOpen and
 * onRow, then calls beforeSum, and, when sum columns are listed, runs a second aggregate query
 * whose single row goes to onSumRow. Each value in that row sits at the position of its index in
 * SumColumns.
 */
using System;
using System.IO;
using Rallevex.EnterpriseServices.DBMaintains;
using Rallevex.EnterpriseServices.DBMaintains.ExcelWriters;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils;
using System.Linq;
using System.Data;
using Rallevex.EnterpriseServices.SqlDoms;
using System.Globalization;

namespace Rallevex.EnterpriseServices.DataForm
{
    public sealed class DFDataAdapter
    {
        /// <summary>
        /// Holds the query, the sum column indexes, the group-sum column indexes and an optional
        /// known total count; every fill path reads it.
        /// </summary>
        private readonly LoadArguments mArgs;
        private IDmoSession mSession;
        /// <summary>
        /// True when no session was passed in. In that case BeforeExec creates a new session on
        /// each public call and AfterExec commits and disposes it, so mSession is replaced every
        /// time.
        /// </summary>
        private readonly bool mAutoSession;

        public DFDataAdapter(LoadArguments args) : this(null, args) { }

        public DFDataAdapter(IDmoSession session, LoadArguments args)
        {
            PCheck.IsNotNullA(args, "args");

            mSession = session;
            mArgs = args;
            mAutoSession = mSession == null;
        }

        #region Fill

        /// <summary>
        /// onOpen runs once with the reader before any row is read, so it can build headers or the
        /// table. onRow runs once per row while the reader is still open. beforeSum runs after the
        /// reader is disposed, which lets PagedFill issue its count query on the same session.
        /// </summary>
        private void doFill(Action<IDQDataReader> onOpen, Action<IDQDataReader> onRow, Action beforeSum, Action<object[]> onSumRow)
        {
            using (var reader = mSession.ExecuteReader(mArgs.DQuery))
            {
                onOpen(reader);

                while (reader.Read())
                {
                    onRow(reader);
                }
            }
            beforeSum();
            if (mArgs.SumColumns.Count != 0)
            {
                // The sum query is a clone of the main query with its select list, grouping,
                // having, ordering, union and paging removed. It keeps only the source and
                // filters, so its aggregates cover every matching record, not just the current
                // page.
                var sumQuery = (DQueryDom)mArgs.DQuery.Clone();
                sumQuery.Columns.Clear();
                sumQuery.GroupBy.Expressions.Clear();
                sumQuery.Having.Conditions.Clear();
                sumQuery.OrderBy.Expressions.Clear();
                sumQuery.UnionNext.Select = null;
                sumQuery.Range=SelectRange.All;

                // Adds one select column per SumColumns entry, in the same order. A column also
                // listed in GroupSumColumns is selected as is rather than wrapped by
                // DQSelectColumn.Sum. For example, SumColumns [2, 5] yields two aggregate columns,
                // and arr[0] and arr[1] map back to columns 2 and 5.
                foreach (var i in mArgs.SumColumns)
                {
                    PCheck.Assert(i >= 0 && i < mArgs.DQuery.Columns.Count, "下标为'" + i + "'的列被标记为合计列，但是却不存在于DQuery.Columns集合中");
                    if (mArgs.GroupSumColumns.IndexOf(i) >= 0)
                        sumQuery.Columns.Add(mArgs.DQuery.Columns[i]);
                    else
                        sumQuery.Columns.Add(DQSelectColumn.Sum(mArgs.DQuery.Columns[i]));
                }
                // ExecuteRow is handed to Dmo.InterCache.Get as the function that runs the sum
                // query. The session is passed as IDmoSessionService, which is null when the
                // session does not implement that interface.
                onSumRow(Dmo.InterCache.Get<object[]>(sumQuery, ExecuteRow, mSession as IDmoSessionService));
            }
        }

        /// <summary>
        /// Reads only the first row of the sum query and copies every field into an array in
        /// select-list order.
        /// </summary>
        private object[] ExecuteRow(DQueryDom sumQuery)
        {
            using (var reader = mSession.ExecuteReader(sumQuery))
            {
                if (!reader.Read())
                {
                    PCheck.Fail("Can't Get sum result in DFDataAdapter");
                    return Array<object>.Empty;
                }

                var arr = new object[reader.FieldCount];
                for (int i = 0; i < arr.Length; i++)
                {
                    arr[i] = reader[i];
                }
                return arr;
            }
        }

        /// <summary>
        /// The table and its columns are created when the reader opens. Each reader row becomes a
        /// new table row with its values copied by position. The sum values are then written into
        /// SumRow under the columns picked by SumColumns.
        /// </summary>
        private DFDataTable doFill(Action beforeSum)
        {
            DFDataTable result = null;
            doFill(reader =>
                         {
                             result = CreateDataTable();
                         }
                  , reader =>
                        {
                            var row = result.Rows.NewRow();
                            // Starts at -1 and pre-increments, so the i-th column in
                            // result.Columns receives reader field i. This depends on
                            // CreateColumns adding one column per DQuery column in select-list
                            // order.
                            int i = -1;
                            foreach (var col in result.Columns)
                            {
                                row[col] = reader[++i];
                            }
                        }, beforeSum, arr =>
                        {
                            for (int i = 0; i < mArgs.SumColumns.Count; i++)
                            {
                                result.SumRow[result.Columns[mArgs.SumColumns[i]]] = arr[i];
                            }
                        });
            return result;
        }

        /// <summary>
        /// Writes a bold header at row 0 from each column's Prompt, then data rows from row 1 on.
        /// It finishes with one bold sum row that has a label in cell 0 and each sum value under
        /// its own column.
        /// </summary>
        public void SaveXls(Stream stream)
        {
            BeforeExec();
            try
            {
                using (var w = new ExcelWriter(stream))
                {
                    var cols = mArgs.DQuery.Columns.Count;
                    int row = 0;
                    doFill(reader =>
                    {
                        for (var i = 0; i < cols; i++)
                        {
                            w.WriteValueBold(0, i, mArgs.DQuery.Columns[i].Prompt);
                        }
                    }, reader =>
                        {
                            // The row counter is incremented before writing. With 3 data rows,
                            // data lands on rows 1 to 3 and the sum row, which increments again,
                            // lands on row 4.
                            row++;
                            for (var i = 0; i < cols; i++)
                            {
                                w.WriteValue(row, i, reader[i]);
                            }
                        }, () => { }, arr =>
                        {
                            row++;
                            w.WriteValueBold(row, 0, "合计");
                            for (int i = 0; i < mArgs.SumColumns.Count; i++)
                            {
                                w.WriteValueBold(row, mArgs.SumColumns[i], arr[i]);
                            }
                        });

                    w.Close();
                }
            }
            finally
            {
                AfterExec();
            }
        }

        /// <summary>
        /// Data lines are always written, while the header line of Prompts and the trailing sum
        /// line are written only when onlyData is false. One object array is reused for every line,
        /// so each WriteRow call sees the buffer filled for that line only.
        /// </summary>
        public void SaveCsv(TextWriter writer, bool onlyData = false)
        {
            BeforeExec();
            try
            {
                using (var w = new CsvWriter(writer))
                {
                    var row = new object[mArgs.DQuery.Columns.Count];
                    doFill(reader =>
                     {
                         if (onlyData) return;

                         for (int i = 0; i < row.Length; i++)
                         {
                             row[i] = mArgs.DQuery.Columns[i].Prompt;
                         }
                         w.WriteRow(row);
                     }, reader =>
                     {
                         for (int i = 0; i < row.Length; i++)
                         {
                             row[i] = reader[i];
                         }
                         w.WriteRow(row);
                     }, () => { }, arr =>
                     {
                         if (onlyData) return;

                         // Clears the reused buffer so non-sum columns are empty in the sum line,
                         // then puts each sum value at its column index. The label goes into
                         // column 0 only when column 0 received no sum value.
                         Array.Clear(row, 0, row.Length);
                         for (int i = 0; i < mArgs.SumColumns.Count; i++)
                         {
                             row[mArgs.SumColumns[i]] = arr[i];
                         }
                         if (row[0] == null)
                         {
                             row[0] = "合计";
                         }
                         w.WriteRow(row);
                     });
                }
            }
            finally
            {
                AfterExec();
            }
        }

        #endregion

        /// <summary>
        /// Opens a ReadUncommitted session only when the constructor received none.
        /// </summary>
        private void BeforeExec()
        {
            if(mAutoSession)
                mSession = Dmo.NewSession(0, SessionBehaviors.None, IsolationLevel.ReadUncommitted);
        }

        /// <summary>
        /// For a session created here, commits through IDmoSessionWithTransaction and then disposes
        /// it. Any exception from either step is caught and not rethrown.
        /// </summary>
        private void AfterExec()
        {
            if (mAutoSession)
            {
                try
                {
                    ((IDmoSessionWithTransaction)mSession).Commit();
                    mSession.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The empty beforeSum means no count query runs, so the full DFDataTable is returned.
        /// </summary>
        public DFDataTable Fill()
        {
            BeforeExec();
            try
            {
                return doFill(() =>
                         {

                         });
            }
            finally
            {
                AfterExec();
            }
        }



        /// <summary>
        /// The count is taken between reading the rows and reading the sums. When the query range
        /// is All, only the table is wrapped. Otherwise the count is also passed as the total.
        /// </summary>
        public PagedDFDataTable PagedFill()
        {
            BeforeExec();
            try
            {
                long count = 0;
                var table = doFill(() => count = ExecuteCount(mArgs));
                return mArgs.DQuery.Range == SelectRange.All ? new PagedDFDataTable(table) : new PagedDFDataTable(count, table);
            }
            finally
            {
                AfterExec();
            }
        }

        /// <summary>
        /// A positive TotalCount is used directly without querying. Zero or a negative value makes
        /// a count query run through AsCount.
        /// </summary>
        private long ExecuteCount(LoadArguments argus)
        {
            return argus.TotalCount > 0 ? argus.TotalCount : ExecuteCount(argus.DQuery);
        }


        /// <summary>
        /// AsCount builds the count form of the query for this session, and the scalar result is
        /// converted to long with the invariant culture.
        /// </summary>
        private long ExecuteCount(DQueryDom dquery)
        {
            var query = dquery.AsCount(mSession);
            return Convert.ToInt64(mSession.ExecuteSqlScalar(query), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Presizes the table from the query range length unless that length is long.MaxValue. For
        /// example, a range of length 20 creates a table with capacity 20.
        /// </summary>
        private DFDataTable CreateDataTable()
        {
            DFDataTable tbl;
            if (mArgs.DQuery.Range.Length == long.MaxValue)
            {
                tbl = new DFDataTable();
            }
            else
            {
                tbl = new DFDataTable((int)mArgs.DQuery.Range.Length);
            }
            CreateColumns(tbl);
            return tbl;
        }

        /// <summary>
        /// Adds one DFDataColumn per query column, named by its Name and described by its DF field,
        /// in select-list order so reader fields map by position.
        /// </summary>
        private void CreateColumns(DFDataTable tbl)
        {
            foreach (var query in mArgs.DQuery.Columns)
            {
                tbl.Columns.Add(new DFDataColumn(query.Name, query.GetDFField()));
            }
        }

    }

}
