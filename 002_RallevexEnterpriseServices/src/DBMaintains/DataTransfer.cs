/*
 * Copies rows from a data source to a destination through a list of transfer columns, counting all
 * rows and the invalid ones. Transfer opens both ends and builds one reused destination row keyed
 * by the columns. For each source row it computes every column value, runs the optional
 * ValidingDataRow check, and writes the row if it passes. Rows rejected by an
 * InValidValueException or by validation raise InvalidDataRow and increase the error count.
 */
using System;
using System.Collections.Specialized;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils;
namespace Rallevex.EnterpriseServices.DBMaintains
{
    public sealed class DataTransfer
    {
        private readonly IDataTransferDataSource mSource;
        private readonly IDataTransferDestination mDest;
        private readonly TransferColumnCollection mCols;

		public DataTransfer(IDataTransferDataSource source, IDataTransferDestination dest)
			: this(source, dest, new TransferColumnCollection())
		{
		}

		public DataTransfer(IDataTransferDataSource source, IDataTransferDestination dest, TransferColumnCollection cols)
		{
			mSource = source;
			mDest = dest;
			mCols = cols;

			// The two-argument constructor passes an empty collection, so Columns must be filled
			// before Transfer.
			PCheck.IsNotNull(mSource);
			PCheck.IsNotNull(mDest);
			PCheck.IsNotNull(mCols);
		}

        public TransferColumnCollection Columns
        {
            get { return mCols; }
        }

        public void Transfer()
        {
            // The using blocks dispose source and destination on success or on any exception;
            // Close is reached only on success.
            using (mSource)
            using (mDest)
            {
                mSource.Open();
                mDest.Open();
                mTransferdRowCount = mErrorRowCount = 0;
                // One dictionary is reused for every row, so handlers and the destination see
                // values that the next row overwrites.
                OrderedDictionary destRow = new OrderedDictionary(mCols.Count);
                for (int i = 0; i < mCols.Count; i++)
                    destRow.Add(mCols[i].Column, null);

                while (mSource.Read())
                {
                    // Counted before validation, so TransferdRowCount includes rows that are also
                    // counted as errors.
                    mTransferdRowCount++;

                    if (ValidAndTransformRow(mSource.CurrentRow, destRow))
                        WriteRow(destRow);
                    OnProgress(mTransferdRowCount, mErrorRowCount);
                }
                mDest.Close();
            }
        }

        public void AutoCreateMappedColumns(TableDef sourceTable, TableDef dstTable)
        {
            Columns.Clear();
            NamePairCollection<ColumnDef> srcCols = sourceTable.Columns;
            foreach (ColumnDef dstCol in dstTable.Columns)
            {
                ColumnDef srcCol;
                // The first pass pairs each destination column with the source column of the same
                // physical name.
                if (srcCols.TryGetValue(dstCol.PhyName, out srcCol))
                    Columns.Add(new MappedColumn(dstCol, srcCol.PhyName));
            }

            // The second pass fills the still-unmapped columns by display name, so physical-name
            // matches take precedence.
            foreach (ColumnDef dstCol in dstTable.Columns)
            {
                if (!Columns.Contains(dstCol.PhyName))
                {
                    ColumnDef srcCol;
                    if (srcCols.TryGetByDisplayName(dstCol.DisplayName, out srcCol))
                        Columns.Add(new MappedColumn(dstCol, srcCol.PhyName));
                }
            }
        }
		#region Progress 事件
		public event EventHandler<Progress2EventArgs> Progress;

        private int mTransferdRowCount;
        private int mErrorRowCount;

        public int ErrorRowCount
        {
            get { return mErrorRowCount; }
        }
        public int TransferdRowCount
        {
            get { return mTransferdRowCount; }
        }

        /// <summary>
        /// Fires only when the row count is a multiple of 50, so 120 rows report at 50 and 100, and
        /// no event covers the remainder.
        /// </summary>
        private void OnProgress(int recs, int errorRecs)
        {
            if (Progress == null)
                return;

            if (recs % 50 == 0) // 如果每次都处罚，性能会显著下降
            {
                Progress2EventArgs e = new Progress2EventArgs(string.Format("转移的总记录数: {0}, 错误记录: {1}", recs, errorRecs));
                Progress(this, e);
            }
        }
		#endregion

        #region ValidingDataRow 事件
        public event EventHandler<ValidingDataRowEventArgs> ValidingDataRow;

        private bool ValidingDestRow(OrderedDictionary srcRow, OrderedDictionary destRow)
        {
            if (ValidingDataRow == null)
                return true;

            ValidingDataRowEventArgs e = new ValidingDataRowEventArgs(destRow);
            ValidingDataRow(this, e);
            // A handler flags the row through InValid; the source row, not the computed one, goes
            // into the error report.
            if (e.InValid)
                OnInvalidDataRow(new InvalidDataRowEventArgs(srcRow, e.Description));
            return !e.InValid;
        }
        #endregion

        #region InvalidDataRow 事件
        public event EventHandler<InvalidDataRowEventArgs> InvalidDataRow;

        private void OnInvalidDataRow(InvalidDataRowEventArgs e)
        {
            mErrorRowCount++;
            if (InvalidDataRow != null)
                InvalidDataRow(this, e);
        }
        #endregion

        private bool ValidAndTransformRow(OrderedDictionary srcRow, OrderedDictionary destRow)
        {
            try
            {
                // Columns compute in order; if one throws InValidValueException, the earlier
                // values stay in destRow but the row is skipped, and other exception types abort
                // Transfer.
                for (int i = 0; i < mCols.Count; i++)
                    destRow[i] = mCols[i].GetValue(srcRow);
                return ValidingDestRow(srcRow, destRow);
            }
            catch (InValidValueException ex)
            {
                OnInvalidDataRow(new InvalidDataRowEventArgs(srcRow, ex.Message));
                return false;
            }
        }

        private void WriteRow(OrderedDictionary destRow)
        {
            try
            {
                mDest.Write(destRow);
            }
            catch (InValidValueException ex)
            {
                // A destination failure reports the computed row rather than the source row.
                OnInvalidDataRow(new InvalidDataRowEventArgs(destRow, ex.Message));
            }
        }
    }
}
