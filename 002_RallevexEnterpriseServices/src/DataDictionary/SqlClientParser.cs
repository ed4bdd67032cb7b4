/*
 * Builds the data dictionary of a SQL Server database by running fixed catalog queries through
 * ISqlUtil. ParseTables first lists the base tables. It then makes four passes (columns, identity,
 * defaults, index columns), and ReadTableRows routes each row to the TableDef named in its first
 * column. The columns pass must run first, because the later passes look up those columns by name.
 * ParseViews reads each view's name with its definition text.
 */
using System;
using System.Data;
using System.Globalization;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// Reads the tables (columns, identity, defaults, primary key, unique constraints, indexes)
    /// and views of a SQL Server database (schema dbo) from its catalog views.
    /// </summary>
    internal sealed class SqlClientParser : DictionaryParser
    {
        /// <summary>
        /// Only base tables are listed here; views are read separately through ViewsSql.
        /// </summary>
        private const string TablesSql =
            "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'";

        /// <summary>
        /// Ordering by ORDINAL_POSITION adds each table's columns in their declared order.
        /// </summary>
        private const string ColumnsSql =
            "SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, IS_NULLABLE"
            + " FROM INFORMATION_SCHEMA.COLUMNS ORDER BY TABLE_NAME, ORDINAL_POSITION";

        /// <summary>
        /// Returns only identity columns; each row flags a column that the columns pass has already
        /// added.
        /// </summary>
        private const string IdentitySql =
            "SELECT t.name AS TABLE_NAME, c.name AS COLUMN_NAME FROM sys.columns c"
            + " JOIN sys.tables t ON t.object_id = c.object_id WHERE c.is_identity = 1";

        /// <summary>
        /// Joins each default constraint to its table and column through parent_object_id and
        /// parent_column_id; definition is the raw expression text that ParseDefaultValue unwraps.
        /// </summary>
        private const string DefaultsSql =
            "SELECT t.name AS TABLE_NAME, c.name AS COLUMN_NAME, d.name AS CONSTRAINT_NAME, d.definition AS DEFINITION"
            + " FROM sys.default_constraints d JOIN sys.tables t ON t.object_id = d.parent_object_id"
            + " JOIN sys.columns c ON c.object_id = d.parent_object_id AND c.column_id = d.parent_column_id";

        /// <summary>
        /// Returns one row per index column. Unnamed entries (heaps) are dropped. Ordering by
        /// key_ordinal puts key columns in key order, so the primary key and IndexDef.Columns list
        /// them correctly.
        /// </summary>
        private const string IndexesSql =
            "SELECT t.name AS TABLE_NAME, i.name AS INDEX_NAME, i.type_desc AS TYPE_DESC, i.is_primary_key AS IS_PRIMARY_KEY,"
            + " i.is_unique_constraint AS IS_UNIQUE_CONSTRAINT, c.name AS COLUMN_NAME, ic.is_descending_key AS IS_DESCENDING_KEY,"
            + " ic.is_included_column AS IS_INCLUDED_COLUMN"
            + " FROM sys.indexes i JOIN sys.tables t ON t.object_id = i.object_id"
            + " JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id"
            + " JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id"
            + " WHERE i.name IS NOT NULL ORDER BY t.name, i.name, ic.key_ordinal, ic.index_column_id";

        /// <summary>
        /// Pairs each view with its module text, which becomes the ViewDef definition.
        /// </summary>
        private const string ViewsSql =
            "SELECT v.name AS VIEW_NAME, m.definition AS DEFINITION FROM sys.views v"
            + " JOIN sys.sql_modules m ON m.object_id = v.object_id";

        public override DbProviderType DbProvider
        {
            get { return DbProviderType.SqlClient; }
        }

        public override DbmsType DBMS
        {
            get { return DbmsType.SqlServer; }
        }

        public override NamePairCollection<TableDef> ParseTables(ISqlUtil sqlUtil)
        {
            NamePairCollection<TableDef> tables = new NamePairCollection<TableDef>();
            // This reader is disposed before the later passes open their own readers on the same
            // ISqlUtil.
            using (IDataReader reader = sqlUtil.ExecuteReader(TablesSql))
            {
                while (reader.Read())
                    tables.Add(new TableDef(reader.GetString(0)));
            }
            // Columns come first because ParseIdentity, ParseDefault and the unique branch of
            // ParseIndexColumn index table.Columns by name.
            ReadTableRows(sqlUtil, ColumnsSql, tables, ParseColumn);
            ReadTableRows(sqlUtil, IdentitySql, tables, ParseIdentity);
            ReadTableRows(sqlUtil, DefaultsSql, tables, ParseDefault);
            ReadTableRows(sqlUtil, IndexesSql, tables, ParseIndexColumn);
            return tables;
        }

        public override NamePairCollection<ViewDef> ParseViews(ISqlUtil sqlUtil)
        {
            NamePairCollection<ViewDef> views = new NamePairCollection<ViewDef>();
            using (IDataReader reader = sqlUtil.ExecuteReader(ViewsSql))
            {
                while (reader.Read())
                    views.Add(new ViewDef(reader.GetString(0), reader.GetString(1)));
            }
            return views;
        }

        /// <summary>
        /// Runs sql and passes each row to parseRow with the table its first column names; rows
        /// of other tables are skipped (INFORMATION_SCHEMA.COLUMNS lists the columns of views too).
        /// </summary>
        private static void ReadTableRows(ISqlUtil sqlUtil, string sql, NamePairCollection<TableDef> tables,
                Action<TableDef, IDataReader> parseRow)
        {
            using (IDataReader reader = sqlUtil.ExecuteReader(sql))
            {
                while (reader.Read())
                {
                    TableDef table;
                    if (tables.TryGetValue(reader.GetString(0), out table))
                        parseRow(table, reader);
                }
            }
        }

        private static void ParseColumn(TableDef table, IDataReader reader)
        {
            MetaType meta = MetaType.CreateDefault(ToSqlDbType(reader.GetString(2)));
            // Length is copied only for char and binary types that are not long and have a
            // non-null maximum length; for example, nvarchar(50) gives Length 50.
            if ((meta.IsCharType || meta.IsBinType) && !meta.IsLong && !reader.IsDBNull(3))
                meta.Length = Convert.ToInt32(reader[3]);
            // Precision and scale are read only for Decimal, which numeric also maps to; for
            // example, decimal(18,2) gives 18 and 2. Convert.ToByte accepts whatever integer type
            // the reader returns.
            if (meta.SqlDbType == SqlDbType.Decimal)
            {
                meta.Precision = Convert.ToByte(reader[4]);
                meta.Scale = Convert.ToByte(reader[5]);
            }
            // IS_NULLABLE holds the text YES or NO, not a bit.
            meta.AllowNull = reader.GetString(6) == "YES";
            table.Columns.Add(new ColumnDef(reader.GetString(1), meta));
        }

        /// <summary>
        /// DATA_TYPE is the type name in lower case; numeric and sysname have no SqlDbType of
        /// their own, and rowversion is timestamp.
        /// </summary>
        private static SqlDbType ToSqlDbType(string dataType)
        {
            // For example, 'int' parses case-insensitively to SqlDbType.Int; a name with no
            // SqlDbType member makes Enum.Parse throw ArgumentException.
            switch (dataType)
            {
                case "numeric":
                    return SqlDbType.Decimal;
                case "sysname":
                    return SqlDbType.NVarChar;
                case "rowversion":
                    return SqlDbType.Timestamp;
                default:
                    return (SqlDbType)Enum.Parse(typeof(SqlDbType), dataType, true);
            }
        }

        private static void ParseIdentity(TableDef table, IDataReader reader)
        {
            table.Columns[reader.GetString(1)].IsIdentity = true;
        }

        private static void ParseDefault(TableDef table, IDataReader reader)
        {
            ColumnDef col = table.Columns[reader.GetString(1)];
            // The value is parsed against the column's MetaType, so ParseColumn must already have
            // set the column's type.
            col.Default = new DefaultDef(reader.GetString(2), ParseDefaultValue(reader.GetString(3), col.Meta));
        }

        /// <summary>
        /// The catalog keeps the default as text, e.g. ((0)), ('abc'), (N'abc') or (getdate()).
        /// Literals become a value of the column's .NET type, so they compare equal to the
        /// default of the expected column; any other expression stays text.
        /// </summary>
        private static object ParseDefaultValue(string definition, MetaType meta)
        {
            string text = definition.Trim();
            // Strips every pair of outer parentheses: ((0)) becomes 0, and (getdate()) becomes
            // getdate().
            while (text.Length >= 2 && text[0] == '(' && text[text.Length - 1] == ')')
                text = text.Substring(1, text.Length - 2).Trim();

            // Nullable wrappers are removed, so an int? column is compared against typeof(int).
            Type type = ((IDotNetTypeDesc)meta.DotNetType.UnWrapNullable()).Type;
            // Removing the N prefix lets Unicode literals go through the same quoted-string
            // branch.
            if (text.StartsWith("N'"))
                text = text.Substring(1);
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
            {
                // Doubled quotes are the SQL escape for a quote: 'it''s' becomes it's.
                string str = text.Substring(1, text.Length - 2).Replace("''", "'");
                DateTime date;
                // A DateTime column accepts only these two invariant formats; a literal in any
                // other form stays a string.
                if (type == typeof(DateTime) && DateTime.TryParseExact(str, new[] { "yyyyMMdd HH:mm:ss", "yyyyMMdd" },
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    return date;
                return str;
            }

            decimal number;
            // Numbers are parsed as decimal and then converted to the column type: 0 on an int
            // column yields int 0, and a value outside the type's range makes ChangeType throw
            // OverflowException.
            if ((type.IsPrimitive || type == typeof(decimal))
                && decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            // Expressions such as getdate() are returned as their unwrapped text.
            return text;
        }

        /// <summary>
        /// The primary key and unique constraints are indexes too: they become the table's
        /// PrimaryKey and the columns' Unique; the other indexes go to Indexes.
        /// </summary>
        private static void ParseIndexColumn(TableDef table, IDataReader reader)
        {
            string indexName = reader.GetString(1);
            // Only the type_desc CLUSTERED counts as clustered; every other value is treated as
            // not clustered.
            bool clustered = reader.GetString(2) == "CLUSTERED";
            string column = reader.GetString(5);
            // The primary key is built up over its rows in key order: the first row creates it,
            // and later rows append their columns.
            if (Convert.ToBoolean(reader[3]))
            {
                table.CreateOrAddPrimarKey(column, indexName, clustered);
            }
            else if (Convert.ToBoolean(reader[4]))
            {
                // Each column of a multi-column unique constraint gets its own UniqueDef carrying
                // the constraint name.
                table.Columns[column].Unique = new UniqueDef(indexName);
            }
            else
            {
                IndexDef index;
                // The first row of an index creates it; later rows of the same index find it by
                // name and add to it.
                if (!table.Indexes.TryGetValue(indexName, out index))
                {
                    index = new IndexDef(clustered ? IndexType.Clustered : IndexType.Normal, indexName, table.PhyName);
                    table.Indexes.Add(index);
                }
                // Included columns go to Includes; key columns keep their sort direction from
                // IS_DESCENDING_KEY.
                if (Convert.ToBoolean(reader[7]))
                    index.Includes.Add(column);
                else
                    index.Columns.Add(new IndexColumnDef(column, Convert.ToBoolean(reader[6])));
            }
        }
    }
}
