/*
 * Generates a create table statement for an OleDb target, Excel or dBase, from a TableDef: the
 * table name with trailing '$' removed, then each column as its name, a type name and null. Type
 * names come from a per-DBMS mapping and fall back to the OleDbType enum name. Gen appends to one
 * buffer, so calling it twice on the same instance repeats the statement.
 */
namespace Rallevex.EnterpriseServices.DbFactories
{
    using Rallevex.EnterpriseServices.DataDictionary;
    using Rallevex.Utils.Data;
    using System.Collections.Generic;
    using System.Data.OleDb;

    internal sealed class OleDbCreateTableGenerator
    {
        private readonly TableDef mTable;
        private readonly DbmsType mDbms;
        private readonly DDLSqlBuffer mBuf;
        public OleDbCreateTableGenerator(TableDef table, DbmsType dbms)
        {
            mBuf = new DDLSqlBuffer(table);
            mTable = table;
            mDbms = dbms;
        }

        public string Gen()
        {
            CreateTable();

            return mBuf.ToString();
        }

        private void CreateTable()
        {
            mBuf.Append("create table ");
            // 'Sheet1$' becomes 'Sheet1'; table and column names are written without brackets
            // here, unlike AppendIdentify.
            mBuf.Append(mTable.PhyName.TrimEnd('$'));
            mBuf.AppendSpace();
            AppendColumns();
        }

        private void AppendColumns()
        {
            mBuf.Append('(');
            AppendColumnDefinitions(mTable.Columns);
            mBuf.Append(')');
        }

        private void AppendColumnDefinitions(IEnumerable<ColumnDef> columns)
        {
            mBuf.Join(columns, AppendColumnDefinition, ", ");
        }

        private void AppendColumnDefinition(ColumnDef col)
        {
            mBuf.Append(col.PhyName);
            mBuf.AppendSpace();
            AppendColumnType(col);
            // Every column is declared nullable; AllowNull and constraints in the ColumnDef are
            // not consulted.
            mBuf.Append(" null");

        }

        private void AppendColumnType(ColumnDef col)
        {
            mBuf.Append(GetColumnTypeName(col.Meta));
        }

        private string GetColumnTypeName(MetaType meta)
        {
            string re = null;
            switch (mDbms)
            {
                case DbmsType.Excel8Linux:
                    re = ExcelColumnType(meta);
                    break;
                case DbmsType.DBase:
                    re = DBaseColumnType(meta);
                    break;
            }
            // A null from the mapping, or a DBMS without a mapping, falls back to the enum name,
            // such as Integer.
            return re ?? meta.OleDbType.ToString();
        }

        private static string DBaseColumnType(MetaType meta)
        {
            // Boolean is tested before the number check, so it maps to Logical; numbers then map
            // to Numeric and character types to Char.
            if (meta.OleDbType == OleDbType.Boolean)
                return "Logical";
            if (meta.IsNumberType)
                return "Numeric";
            if (meta.IsCharType)
                return "Char";

            return null;
        }

        private static string ExcelColumnType(MetaType meta)
        {
            switch (meta.OleDbType)
            {
                case OleDbType.BigInt:
                    return "Int";
                case OleDbType.Boolean:
                    return "Char";
            }
            if (meta.IsCharType)
                return "Char";
            return null;
        }
    }
}
