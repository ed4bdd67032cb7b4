/*
 * Buffers written rows into batches of 100 and passes each full batch, as a data reader over the
 * configured columns, to a background bulk-copy queue that writes it into the destination table.
 * Each row is copied as it is buffered, and DBNull in not-null destination columns is replaced by
 * a default. Close queues the partial last batch and waits for the queue, which rethrows a worker
 * failure; Dispose does neither. Source column i maps to the table column whose physical name
 * matches it, ignoring case.
 */
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using Rallevex.Utils.TypeDescs;
using System;

namespace Rallevex.EnterpriseServices.DBMaintains
{
	/// <summary>
	/// 可以把数据直接写入指定的目的表
	/// </summary>
	public sealed class SqlBulkCopyDestination :  IDataTransferDestination
	{
		/// <summary>
		/// Also given to the queue as SqlBulkCopy.BatchSize, so each queued reader holds at most
		/// one server batch.
		/// </summary>
		private const int BatchSize = 100;
		
		private readonly DataColumnDef[] mCols;
		private List<OrderedDictionary> mRows;
		private readonly SqlBulkCopyTaskQueue TaskQueue;
		/// <summary>
		/// Pairs of a position in the configured columns and the value that AddRow writes there
		/// when the row holds DBNull.
		/// </summary>
		private readonly List<KeyValuePair<int, object>> ToNotNullColumns;
		
		/// <summary>
		/// 创建SqlBulkCopy时, 会自动开启一个线程, 可以通过AddTask()来往这个任务队列中添加复制任务.
		/// 当调用Join的时候, 将等待队列中的所有任务执行完毕.
		/// 另: 声明一个使用线程的高级累行为也是不合适的, 但此类的行为描述比较简单: "提交一个任务, 执行完毕后自动关闭", 类名用Destination暗示客户将数据直接
		/// 把数据写入到某个目的地, 不用去关心其他事情.
		/// </summary>
		public SqlBulkCopyDestination(SqlConnection con, DataColumnDef[] cols, TableDef table)
		{
			mCols = cols;
			mRows = new List<OrderedDictionary>(BatchSize);
			TaskQueue = new SqlBulkCopyTaskQueue(con, BatchSize, table.PhyName);
			InitColumnMapping(TaskQueue, table, cols);
			ToNotNullColumns = FindToNotNullColumns(table, cols);
		}

		/// <summary>
		/// 没有提供值的NotNull列应该有个默认值
		/// </summary>
		static List<KeyValuePair<int, object>> FindToNotNullColumns(TableDef table, DataColumnDef[] cols)
		{
			List<KeyValuePair<int, object>> ret = new List<KeyValuePair<int, object>>();
			for (int i=0; i<cols.Length; i++) {
				DataColumnDef srcCol = cols[i];
				// A source column with no matching table column makes FindIndex throw, so
				// construction fails.
				ColumnDef dstCol = table.Columns[FindIndex(table, srcCol.Name)];
				if (!dstCol.AllowNull) {
					object val = ResolveDefaultValue(dstCol);
					// A not-null column with no declared default and no numeric kind gets no
					// entry, so its DBNull is passed on unchanged.
					if (val != null) {
						ret.Add( new KeyValuePair<int,object>(i, val));
					}
				}
			}
			return ret;
		}
		
		static object ResolveDefaultValue(ColumnDef col) {
			if (col.Default != null) {
				return col.Default.Value;
			}
			// Falls back to a zero of the column's kind; for example, BigInt gives (long)0, and
			// any kind other than the four numeric ones gives null.
			return ResolveDefaultValue(col.Meta.DotNetType.Kind);
		}
		
		#region implementation IDataTransferDestination
		public void Write(OrderedDictionary row)
		{
			AddRow(mRows, row);
			// The full list is replaced rather than cleared because the queued reader still holds
			// it.
			if (mRows.Count == BatchSize)
			{
				TaskQueue.AddTask(new DataReaderForSqlBulkLoader(mRows, mCols));
				mRows = new List<OrderedDictionary>(BatchSize);
			}
		}
			
		public void Open()
		{
			//NO-OP
		}

		public void Close()
		{
			// With no buffered rows nothing is queued, but Join still waits for earlier batches.
			if (mRows.Count != 0)
			{
				TaskQueue.AddTask(new DataReaderForSqlBulkLoader(mRows, mCols));
			}
			TaskQueue.Join();
		}
		#endregion

		#region implementation IDispose
		/// <summary>
		/// Close与Dispose有区别: Close还希望继续向目的地写入数据, Dispose则不希望再写入数据,
		/// 数据有可能并未全部写入.
		/// </summary>
		public void Dispose()
		{
			// Does not flush, so rows still buffered are not written; the worker ends after the queued ones.
			TaskQueue.Dispose();
		}
		#endregion
		

		static void InitColumnMapping(SqlBulkCopyTaskQueue queue, TableDef dstTable, DataColumnDef[] cols)
		{
			for (int i = 0; i < cols.Length; ++i)
			{
				// Source ordinal i maps to the destination ordinal found by name; for example,
				// cols [Name, Id] against table columns [Id, Name] map 0 to 1 and 1 to 0.
				queue.MapColumn(i, FindIndex(dstTable, cols[i].Name));
			}
		}

		static int FindIndex(TableDef table, string colName)
		{
			for (int i = 0; i < table.Columns.Count; ++i)
			{
				if (string.Compare(table.Columns[i].PhyName, colName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}
			throw new RallevexLibException("Internal error: 9de6507a-a0ca-4d1e-985b-1dbff82d37ab");
		}

		/// <summary>
		/// SqlBulkCopyTaskQueue.AddTask()是异步调用的, 往队列中添加任务后由其他线程去执行,
		/// 因此: 添加任务前, 需要拷贝一份用于添加的row, 以免: 队列中的任务因为引用的row还没
		/// 执行完就被修改了.
		/// </summary>
		void AddRow(ICollection<OrderedDictionary> rows, OrderedDictionary row)
		{
			var cloned = new OrderedDictionary(row.Count);
			foreach (DictionaryEntry entry in row)
			{
				cloned.Add(entry.Key, entry.Value);
			}

			foreach(var valPair in ToNotNullColumns)
			{
				// The key is an int, so the positional indexer is used, which relies on each row's
				// entries being in the same order as the configured columns.
				if (cloned[valPair.Key] == DBNull.Value)
				{
					cloned[valPair.Key] = valPair.Value;
				}
			}

			rows.Add(cloned);
		}
		
		static object ResolveDefaultValue(TypeKind typeKind)
		{
			// Only these four kinds have a zero default.
			switch (typeKind) {
				case TypeKind.Integer : return 0;
				case TypeKind.SmallInt : return (short)0;
				case TypeKind.BigInt : return (long)0;
				case TypeKind.Decimal : return 0.0M;
			}
			return null;
		}
	};
}
