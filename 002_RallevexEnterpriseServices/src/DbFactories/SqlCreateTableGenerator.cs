/*
 * Builds the full creation script for one table: a single "create table" statement listing every
 * column with the primary key written as a table constraint, followed by one create-index
 * statement per index. Gen runs these two steps in order and returns the buffer text.
 */
using System.Linq;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DbFactories {
    /// <summary>
    /// 创建表的创建语句生成器
    /// </summary>
    internal sealed class SqlCreateTableGenerator {
        private readonly TableDef mTbl;
        private readonly DDLSqlBuffer mBuf;

        public SqlCreateTableGenerator(TableDef tbl) {
            this.mTbl = tbl;
            this.mBuf = new DDLSqlBuffer(mTbl);
            // A table with no columns is rejected when the generator is built, before any SQL is
            // written.
            PCheck.Assert(tbl.Columns.Count != 0);
        }

        public string Gen() {
            CreateTable();
            CreateIndexes();
            return mBuf.ToString();
        }

        private void CreateTable() {
            mBuf.Append("create table ");
            mBuf.AppendTableName();
            mBuf.AppendSpace();
            AppendColumns();
        }

        private void CreateIndexes() {
            mTbl.Indexes.EForEach(mBuf.CreateIndex);
        }

        private void AppendColumns() {
            mBuf.Append('(');
            mBuf.AppendColumnDefinitions(mTbl.Columns);
            // The primary key constraint goes inside the same parentheses, after the column
            // definitions.
            mBuf.SepAppend(", ", AppendTableConstraint, mTbl);
            mBuf.Append(')');
        }

        private void AppendTableConstraint(TableDef tbl) {
            PrimaryKeyDef key = tbl.PrimaryKey;
            // Without a primary key this callback writes nothing.
            if (key != null) {
                mBuf.Append("constraint ");
                mBuf.Append(key.PhyName);
                mBuf.Append(" primary key ");
                mBuf.Append(key.Clustered ? "clustered (" : "nonclustered (");
                mBuf.Join(key.Columns, mBuf.AppendIdentify, ", ");
                mBuf.Append(')');
            }
        }
    }
}
