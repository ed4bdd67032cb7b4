/*
 * Compares a table definition read from the database with the expected definition and writes, into
 * one shared DDLSqlBuffer, the SQL statements that move the table to the expected shape. Gen
 * drives a fixed sequence: match columns by physical name, add the new ones, alter the matched
 * ones, then update indexes and the primary key in an order that depends on whether an expected
 * index is clustered. Column type changes first drop the indexes, defaults and unique constraints
 * that would block them, then recreate them. Columns present only in the database produce no
 * statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DbFactories {
    /// <summary>
    /// 生成将数据表从老的状态变化到新的状态的SQL字符串
    /// </summary>
    internal sealed class SqlAlterTableGenerator {
        /// <summary>
        /// Current state of the table as found in the database; the source side of every
        /// comparison.
        /// </summary>
        private readonly TableDef mTblInDb;
        /// <summary>
        /// Target state the generated statements must reach.
        /// </summary>
        private readonly TableDef mTblExpected;

        /// <summary>
        /// Single output buffer that every step appends to; it is built from the database-side
        /// table.
        /// </summary>
        private readonly DDLSqlBuffer mBuf;

        public SqlAlterTableGenerator(TableDef tblInDb, TableDef tblExpected) {
            this.mTblInDb = tblInDb;
            this.mTblExpected = tblExpected;

            this.mBuf = new DDLSqlBuffer(mTblInDb);
        }

        /// <summary>
        /// Columns are handled before indexes and the primary key so that those later statements
        /// see the final column definitions. Each call appends to the same buffer and nothing
        /// clears it.
        /// </summary>
        public string Gen() {
            List<ColumnDef> newColumns;
            IEnumerable<Tuple<ColumnDef, ColumnDef>> existCols;
            SplitColumns(out newColumns, out existCols);

            AppendNewColumns(newColumns);
            UpdateColumns(existCols);

            if (ExpectedHasClusteredIndex()) {
                //索引和约束(primary key)的顺序是有关系的。
                //如果预期有聚集索引，那么这个聚集索引将自动作为主键。
                //如果我们删除当前主键约束，那么数据表的底层数据将重建，然后再创建索引
                //这样后面创建索引将重新导致数据表重建
                //正确的姿势是先创建索引，再重建主键（此时聚集索引已经存在，重建主键不会再重建数据表了）。
                UpdatePrimaryKey();
                UpdateIndexes();
            }
            else {
                // Without an expected clustered index, indexes are updated before the primary key.
                UpdateIndexes();
                UpdatePrimaryKey();
            }
            
            return mBuf.ToString();
        }

        /// <summary>
        /// True when any expected index is clustered; an empty index list gives false.
        /// </summary>
        private bool ExpectedHasClusteredIndex() {
            return mTblExpected.Indexes.Any(x => x.IndexType == IndexType.Clustered);
        }

        /// <summary>
        /// A changed key is always dropped and re-added, never altered; if only one side has a key,
        /// only the drop or only the add is emitted.
        /// </summary>
        private void UpdatePrimaryKey() {
            PrimaryKeyDef inDb = mTblInDb.PrimaryKey;
            PrimaryKeyDef expect = mTblExpected.PrimaryKey;
            if (IsPrimaryKeyChanged(inDb, expect)) {
                if (inDb != null) {
                    DropConstraint(inDb.PhyName);
                }
                if (expect != null) {
                    AddPrimaryKey(expect);
                }
            }
        }

        /// <summary>
        /// Exactly one side null counts as changed, both null as unchanged. Otherwise the clustered
        /// flag and the column list are compared, with order mattering: (A, B) against (B, A) is a
        /// change. The key names are not compared, so a rename alone emits nothing.
        /// </summary>
        private static bool IsPrimaryKeyChanged(PrimaryKeyDef dbKey, PrimaryKeyDef expectedKey) {
            if ((dbKey == null) ^ (expectedKey == null)) return true;
            if (dbKey == null) return false; //到这里说明两者都空

            //都不为空时
            //作用不一样或主键列有变动都将影响修改主键
            return dbKey.Clustered != expectedKey.Clustered || !dbKey.Columns.SequenceEqual(expectedKey.Columns);
        }

        /// <summary>
        /// Emits, for example, "alter table T add constraint PK_T primary key clustered (A, B)".
        /// </summary>
        private void AddPrimaryKey(PrimaryKeyDef key) {
            AppendStart();
            mBuf.Append(" add constraint ");
            mBuf.Append(key.PhyName);
            mBuf.Append(" primary key " + (key.Clustered ? "clustered" : "nonclustered") + " (");
            mBuf.Join(key.Columns, mBuf.AppendIdentify, ", ");
            mBuf.Append(')');
        }

        /// <summary>
        /// Obsolete indexes are dropped first, then new ones are created, then changed ones are
        /// recreated.
        /// </summary>
        private void UpdateIndexes() {
            List<IndexDef> newIndexes;
            IEnumerable<Tuple<IndexDef, IndexDef>> existIndexes;
            SplitIndexes(out newIndexes, out existIndexes);

            DropOutdateIndexes();
            newIndexes.EForEach(mBuf.CreateIndex);
            UpdateExistIndexes(existIndexes);
        }

        private void UpdateExistIndexes(IEnumerable<Tuple<IndexDef, IndexDef>> existIndexes) {
            // Only pairs that differ are recreated, sorted by the database-side index type in
            // descending enum order.
            IOrderedEnumerable<Tuple<IndexDef, IndexDef>> changed = existIndexes.Where(pair => IsIndexChanged(pair)).OrderByDescending(pair => pair.Item1.IndexType);
            changed.EForEach(x => mBuf.ReCreateIndex(x.Item1, x.Item2));
        }

        /// <summary>
        /// An index counts as changed when its type differs, its key columns differ in order, name
        /// (ignoring case) or direction, or its include list differs in order or name (ignoring
        /// case).
        /// </summary>
        private static bool IsIndexChanged(Tuple<IndexDef, IndexDef> tuple) {
            IndexDef inDb = tuple.Item1;
            IndexDef expected = tuple.Item2;
            return !(inDb.IndexType == expected.IndexType
                    && inDb.Columns.SequenceEqual(expected.Columns, new IndexColumnDefEquality())
                    && inDb.Includes.SequenceEqual(expected.Includes, StringComparer.InvariantCultureIgnoreCase))
                ;
        }

        /// <summary>
        /// Column names match case-insensitively; the hash lowercases the name, so names equal
        /// under this comparer hash alike.
        /// </summary>
        private class IndexColumnDefEquality : IEqualityComparer<IndexColumnDef> {
            public bool Equals(IndexColumnDef x, IndexColumnDef y) {
                return string.Equals(x.ColName, y.ColName, StringComparison.InvariantCultureIgnoreCase) && x.IsDesc == y.IsDesc;
            }

            public int GetHashCode(IndexColumnDef idx) {
                return idx.ColName.ToLowerInvariant().GetHashCode() + idx.IsDesc.GetHashCode();
            }
        }

        /// <summary>
        /// Any database index whose physical name, ignoring case, is absent from the expected
        /// indexes is dropped.
        /// </summary>
        private void DropOutdateIndexes() {
            IEnumerable<IndexDef> dropList = mTblInDb.Indexes.Except(mTblExpected.Indexes, new PhyNameEquality<IndexDef>());
            dropList.EForEach(mBuf.DropIndex);
        }

        /// <summary>
        /// Matches items by physical name, ignoring case.
        /// </summary>
        private class PhyNameEquality<T> : IEqualityComparer<T> where T : NamePair {
            public bool Equals(T x, T y) {
                return string.Equals(x.PhyName, y.PhyName, StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(T obj) {
                return obj.PhyName.ToLowerInvariant().GetHashCode();
            }
        }

        private void UpdateColumns(IEnumerable<Tuple<ColumnDef, ColumnDef>> existCols) {
            //列定义变更起始于索引要先删除(要引用列)
            List<IndexDef> invokeIndexList = existCols.Where(tuple => ColumnTypeNeedUpdate(tuple.Item1, tuple.Item2)).SelectMany(tuple => GetDependedIndexesOnColumn(tuple.Item1), (tuple, idx) => idx).Distinct().ToList();
            // Distinct keeps an index that covers several changed columns from being dropped
            // twice; the same list is recreated after the loop.
            invokeIndexList.EForEach(mBuf.DropIndex);

            foreach (var tuple in existCols) {
                ColumnDef dbCol = tuple.Item1;
                ColumnDef newCol = tuple.Item2;

                // The default is dropped before the type change and added back after it, so the
                // alter column statement never runs against an attached default.
                DropDefaultValue(dbCol, newCol);

                UpdateColunmType(dbCol, newCol);
                
                CreateDefaultValue(dbCol, newCol);

                // Unique changes come last, after the column has its final type.
                UpdateUnique(dbCol, newCol);
            }

            //UNIQUE 约束不用再建

            invokeIndexList.EForEach(mBuf.CreateIndex);
        }

        /// <summary>
        /// Any one of the four conditions is enough to emit an alter column statement.
        /// </summary>
        private static bool ColumnTypeNeedUpdate(ColumnDef dbCol, ColumnDef newCol) {
            return IsTypeWeightExtended(dbCol, newCol)
                    || IsLengthExtended(dbCol, newCol)
                    || IsAllowNullChanged(dbCol, newCol)
                    || IsSmallDateTimeToDateTime(dbCol, newCol);
        }

        /// <summary>
        /// Acts only when a unique constraint appears or disappears; a constraint present on both
        /// sides is left alone.
        /// </summary>
        private void UpdateUnique(ColumnDef dbCol , ColumnDef newCol) {
            if (UniqueDropped(dbCol, newCol)) {
                DropUnique(dbCol);
            }
            else if (UniqueAdded(dbCol, newCol)) {
                CreateUnique(newCol);
            }
        }

        private void CreateUnique(ColumnDef newCol) {
            AppendStart();
            mBuf.Append(" add constraint ");
            mBuf.Append(newCol.Unique.PhyName);
            mBuf.Append(" unique (");
            mBuf.AppendIdentify(newCol.PhyName);
            mBuf.Append(')');
        }

        private static bool UniqueAdded(ColumnDef dbCol, ColumnDef newCol) {
            return dbCol.Unique == null && newCol.Unique != null;
        }

        private void DropUnique(ColumnDef col) {
            DropConstraint(col.Unique.PhyName);
        }

        private static bool UniqueDropped(ColumnDef dbCol, ColumnDef newCol) {
            return dbCol.Unique != null && newCol.Unique == null;
        }

        /// <summary>
        /// Going from null to not null first fills existing nulls with the default so the following
        /// alter column to not null can succeed on existing rows.
        /// </summary>
        private void UpdateColunmType(ColumnDef dbCol, ColumnDef newCol) {
            if (IsNullToNotNull(dbCol, newCol)) {
                UpdateNullValueToDefault(newCol);
            }
            if (ColumnTypeNeedUpdate(dbCol, newCol)) {
                AppendAlterType(dbCol, newCol);
            }
        }

        /// <summary>
        /// Indexes are looked up in the database-side table, since those are the ones that exist
        /// and must be dropped.
        /// </summary>
        private IEnumerable<IndexDef> GetDependedIndexesOnColumn(ColumnDef col) {
            return mTblInDb.Indexes.Where(x => x.Columns.Contains(col.PhyName));
        }

        /// <summary>
        /// 对数据表与新定义的字段，是否都是可能会变长的类型
        /// </summary>
        private static bool IsLengthExtended(ColumnDef dbCol, ColumnDef newCol) {
            // Only binary and character types are checked, and only growth counts: 50 to 100
            // returns true, 100 to 50 returns false.
            if (IsLengthableType(newCol)) {
                int newLength = newCol.Meta.Length;
                int dbLength = dbCol.Meta.Length;
                return (newLength > dbLength); //dbLength 长度是有效的
            }
            else return false;
        }

        private static bool IsLengthableType(ColumnDef newCol) {
            return newCol.Meta.IsBinType || newCol.Meta.IsCharType;
        }

        /// <summary>
        /// 删除字段的默认值定义
        /// </summary>
        /// <param name="dbCol"></param>
        /// <param name="newCol"></param>
        private void DropDefaultValue(ColumnDef dbCol, ColumnDef newCol) {
            // Dropped only when the default must change and the database column actually has one.
            if (NeedUpdateDefaultValue(dbCol, newCol)) {
                if (HasDefaultValue(dbCol)) {
                    DropDefaultValue(dbCol);
                }
            }
        }

        /// <summary>
        /// 加上字段的默认值定义
        /// </summary>
        /// <param name="dbCol"></param>
        /// <param name="newCol"></param>
        private void CreateDefaultValue(ColumnDef dbCol, ColumnDef newCol) {
            // Added only when the default must change and the expected column defines one.
            if (NeedUpdateDefaultValue(dbCol, newCol)) {
                if (HasDefaultValue(newCol)) {
                    AddDefaultValue(newCol);
                }
            }
        }

        /// <summary>
        /// A change is needed when the type weight grows, when exactly one side has a default, or
        /// when both have one and the values differ by object.Equals. Both defaults 0 with no type
        /// growth gives false.
        /// </summary>
        private static bool NeedUpdateDefaultValue(ColumnDef dbCol, ColumnDef newCol) {
            return IsTypeWeightExtended(dbCol, newCol)
                || ((dbCol.Default == null) ^ (newCol.Default == null))
                || (dbCol.Default != null && newCol.Default != null && !object.Equals(dbCol.Default.Value, newCol.Default.Value));
        }

        private void UpdateNullValueToDefault(ColumnDef newCol) {
            // Without a default there is no value to replace existing nulls with, so generation
            // stops with an exception.
            if (newCol.Default == null)
                throw new RallevexLibException("字段从 null 修改为 not null，必须提供默认值。" + mTblInDb.PhyName + "/" + newCol.PhyName);
            mBuf.NewLine("update ");
            mBuf.AppendTableName();
            mBuf.Append(" set ");
            mBuf.AppendIdentify(newCol.PhyName);
            mBuf.Append(" = ");
            mBuf.AppendConstValue(newCol.Default.Value);
            mBuf.Append(" where ");
            mBuf.AppendIdentify(newCol.PhyName);
            mBuf.Append(" is null");
        }

        private static bool IsNullToNotNull(ColumnDef dbCol, ColumnDef newCol) {
            return dbCol.AllowNull && !newCol.AllowNull;
        }

        private static bool HasDefaultValue(ColumnDef col) {
            return col.Default != null;
        }

        private void DropDefaultValue(ColumnDef dbCol) {
            DropConstraint(dbCol.Default.PhyName);
        }

        private void SplitColumns(out List<ColumnDef> newColumns, out IEnumerable<Tuple<ColumnDef, ColumnDef>> existCols) {
            SplitItems(mTblInDb.Columns, mTblExpected.Columns, out newColumns, out existCols);
        }

        private void SplitIndexes(out List<IndexDef> newIndexes, out IEnumerable<Tuple<IndexDef, IndexDef>> existIndexes) {
            SplitItems(mTblInDb.Indexes, mTblExpected.Indexes, out newIndexes, out existIndexes);
        }

        /// <summary>
        /// Each expected item is looked up in the database items by physical name; a hit becomes a
        /// (database, expected) pair, a miss goes to the new list. Items only in the database
        /// appear in neither output, and both outputs follow the order of the expected items.
        /// </summary>
        private static void SplitItems<T>(NamePairCollection<T> dbItems, IEnumerable<T> expectItems, out List<T> newItems, out IEnumerable<Tuple<T, T>> existItems) where T : NamePair {
            newItems = new List<T>();
            var tmpList = new List<Tuple<T, T>>();
            existItems = tmpList;

            foreach (T expect in expectItems) {
                T inDb;
                if (dbItems.TryGetValue(expect.PhyName, out inDb)) {
                    tmpList.Add(Tuple.Create(inDb, expect));
                }
                else {
                    newItems.Add(expect);
                }
            }
        }

        private void AppendNewColumns(List<ColumnDef> newColumns) {
            // With no new columns nothing is emitted; otherwise all of them go into one "alter
            // table ... add" statement.
            if (newColumns.Count == 0) return;

            AppendStart();
            mBuf.Append(" add ");
            mBuf.AppendColumnDefinitions(newColumns);
        }

        /// <summary>
        /// 年月日 + 时间 -> 只有年月日 不变
        /// </summary>
        private static bool IsSmallDateTimeToDateTime(ColumnDef dbCol, ColumnDef newCol) {
            // The assertion stops generation when either side of this change has a default.
            if (dbCol.Meta.SqlDbType == System.Data.SqlDbType.SmallDateTime && newCol.Meta.SqlDbType == System.Data.SqlDbType.DateTime) {
                PCheck.Assert(dbCol.Default == null && newCol.Default == null, "字段'{0}'不能从 smalldatetime -> datetime, 新旧字段都不能含有默认值", dbCol.PhyName);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 是否允许为 null 属性需要变更
        /// </summary>
        private static bool IsAllowNullChanged(ColumnDef dbCol, ColumnDef newCol) {
            // Requires the same SqlDbType on both sides; when the type also differs, the other
            // checks decide.
            return dbCol.AllowNull != newCol.AllowNull && dbCol.Meta.SqlDbType == newCol.Meta.SqlDbType;
        }

        /// <summary>
        /// 字段的类型级别是否扩展 （允许数据表从 smallint 扩展到 int ，但不允许从 int 缩减到 smallint）
        /// </summary>
        private static bool IsTypeWeightExtended(ColumnDef dbCol, ColumnDef newCol) {
            // Compares weights from the TypeWeight table: Int16 (254) to Int32 (255) is a
            // widening, Int32 to Int16 is not. Kinds left at Int32.MaxValue never count as the new
            // side, and never count as widened from. A fixed-width character type moving to text
            // or ntext also counts.
            int newWeight = GetTypeWeight(newCol);
            int dbWeight = GetTypeWeight(dbCol);
            bool b = newWeight > dbWeight && newWeight != Int32.MaxValue;
            return b || IsCharsToText(dbCol, newCol); //这点是定制逻辑，数据库级别没这种关系
        }

        private static bool IsCharsToText(ColumnDef dbCol, ColumnDef newCol) {
            return IsNonTextChar(dbCol.Meta.SqlDbType) && IsText(newCol.Meta.SqlDbType);
        }

        private static bool IsText(System.Data.SqlDbType sqlDbType) {
            return sqlDbType == System.Data.SqlDbType.Text
                    || sqlDbType == System.Data.SqlDbType.NText;
        }

        /// <summary>
        /// Only the four plain character types qualify.
        /// </summary>
        private static bool IsNonTextChar(System.Data.SqlDbType sqlDbType) {
            switch (sqlDbType) {
                case System.Data.SqlDbType.Char:
                case System.Data.SqlDbType.NChar:
                case System.Data.SqlDbType.NVarChar:
                case System.Data.SqlDbType.VarChar:
                    return true;
                //不支持 nvarchar max 等
                default:
                    return false;
            }
        }

        private void AddDefaultValue(ColumnDef newCol) {
            AppendStart();
            mBuf.Append(" add constraint ");
            mBuf.Append(newCol.Default.PhyName);
            mBuf.Append(" default ");
            mBuf.AppendConstValue(newCol.Default.Value);
            mBuf.Append(" for ");
            mBuf.AppendIdentify(newCol.PhyName);
        }

        private void AppendStart() {
            mBuf.NewLine("alter table ");
            mBuf.AppendTableName();
        }

        private void AppendAlterType(ColumnDef dbCol, ColumnDef newCol) {
            // A unique constraint on the column is dropped before the type change and recreated
            // afterwards with the database-side constraint name.
            if (dbCol.Unique != null) {
                DropUnique(dbCol);
            }

            AppendStart();
            mBuf.Append(" alter column ");
            mBuf.AppendColumnDefinition(newCol, true);

            if (dbCol.Unique != null) {
                CreateUnique(dbCol);
            }
        }

        private void DropConstraint(string name) {
            AppendStart();
            mBuf.Append(" drop constraint ");
            mBuf.Append(name);
        }

        /// <summary>
        /// The weight is read by the numeric value of the column's .NET type kind.
        /// </summary>
        private static int GetTypeWeight(ColumnDef col) {
            int res = TypeWeight[(int)col.Meta.DotNetType.Kind];
            return res;
        }

        private static readonly int[] TypeWeight = InitTypeWeight();

        /// <summary>
        /// The array covers every TypeKind value, defaulting to Int32.MaxValue; the assertion caps
        /// the enum below 50. Listed kinds get rising weights from Byte (253) to DBString (261),
        /// and Code and Xml share 262, so neither counts as wider than the other.
        /// </summary>
        private static int[] InitTypeWeight() {
            int max = Enum.GetValues(typeof(TypeKind)).Cast<int>().Max();
            PCheck.Assert(max < 50);

            int[] arr = ArrayUtil.Init(max+1, Int32.MaxValue);
            arr[(int)TypeKind.Byte] = 253;
            arr[(int)TypeKind.Int16] = 254;
            arr[(int)TypeKind.Int32] = 255;
            arr[(int)TypeKind.Int64] = 256;
            arr[(int)TypeKind.Decimal] = 257;
            arr[(int)TypeKind.Text] = 258;
            arr[(int)TypeKind.Bytes] = 259;
            arr[(int)TypeKind.DateTime] = 260;

            arr[(int)TypeKind.DBString] = 261;
            arr[(int)TypeKind.Code] = 262;
            arr[(int)TypeKind.Xml] = 262;

            return arr;
        }
    }
}
