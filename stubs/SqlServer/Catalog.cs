// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// The SQL Server catalog views the project reads (sysobjects, sys.tables/columns/indexes/..., INFORMATION_SCHEMA,
    /// the DMVs of DbDiag), as SQLite temp tables with SQL Server's column types, refilled from sqlite_master before a
    /// statement reads them (sys.tables -> sys_tables, INFORMATION_SCHEMA.COLUMNS -> INFORMATION_SCHEMA_COLUMNS).
    /// </summary>
    internal static class Catalog
    {
        // name, system_type_id, max_length, precision, scale
        private static readonly object[][] mTypes =
        {
            new object[] { "image", 34, 16, 0, 0 }, new object[] { "text", 35, 16, 0, 0 },
            new object[] { "uniqueidentifier", 36, 16, 0, 0 }, new object[] { "date", 40, 3, 10, 0 },
            new object[] { "time", 41, 5, 16, 7 }, new object[] { "datetime2", 42, 8, 27, 7 },
            new object[] { "tinyint", 48, 1, 3, 0 }, new object[] { "smallint", 52, 2, 5, 0 },
            new object[] { "int", 56, 4, 10, 0 }, new object[] { "smalldatetime", 58, 4, 16, 0 },
            new object[] { "real", 59, 4, 24, 0 }, new object[] { "money", 60, 8, 19, 4 },
            new object[] { "datetime", 61, 8, 23, 3 }, new object[] { "float", 62, 8, 53, 0 },
            new object[] { "ntext", 99, 16, 0, 0 }, new object[] { "bit", 104, 1, 1, 0 },
            new object[] { "decimal", 106, 17, 38, 38 }, new object[] { "numeric", 108, 17, 38, 38 },
            new object[] { "smallmoney", 122, 4, 10, 4 }, new object[] { "bigint", 127, 8, 19, 0 },
            new object[] { "varbinary", 165, 8000, 0, 0 }, new object[] { "varchar", 167, 8000, 0, 0 },
            new object[] { "binary", 173, 8000, 0, 0 }, new object[] { "char", 175, 8000, 0, 0 },
            new object[] { "timestamp", 189, 8, 0, 0 }, new object[] { "nvarchar", 231, 8000, 0, 0 },
            new object[] { "nchar", 239, 8000, 0, 0 }, new object[] { "xml", 241, -1, 0, 0 },
        };

        /// <summary>A view's text as created (kept in a /*DEF:...:DEF*/ comment), else the stored SQLite text.</summary>
        private const string ViewText = "case when instr(m.sql, '/*DEF:') > 0 then substr(m.sql, instr(m.sql, '/*DEF:') + 6, " +
            "instr(m.sql, ':DEF*/') - instr(m.sql, '/*DEF:') - 6) else m.sql end";

        /// <summary>Catalog tables: name, SQL Server column types, and the query over sqlite_master that fills them.</summary>
        public static List<string[]> Tables(string db)
        {
            string name = Token.Str(db).Text;
            const string Objects = "main.sqlite_master m where m.type in ('table', 'view') and m.name not like 'sqlite_%'";
            const string Columns = "main.sqlite_master m join pragma_table_info(m.name) p where m.type in ('table', 'view') and m.name not like 'sqlite_%'";
            // Every object reports schema_id 1 and is_ms_shipped 0, and sys_schemas holds a single
            // dbo row. SQL Server's sys.schemas also lists sys, guest and INFORMATION_SCHEMA.
            const string ObjectColumns = "name sysname, object_id int, schema_id int, parent_object_id int, type char(2), type_desc nvarchar(60), is_ms_shipped bit";
            // is_computed is always 0 here, where SQL Server gives 1 for computed columns.
            // collation_name is Chinese_PRC_CI_AS for binary, varbinary and image columns as well
            // as character ones, because the 'chars' test is non-null for both. SQL Server leaves
            // the collation null for any column that is not character data, and the same holds for
            // INFORMATION_SCHEMA_COLUMNS below.
            const string ColumnColumns = "object_id int, name sysname, column_id int, system_type_id tinyint, user_type_id int, max_length smallint, " +
                "precision tinyint, scale tinyint, is_nullable bit, is_identity bit, is_computed bit, default_object_id int, collation_name sysname";
            // sys_types lists only the types in mTypes. Rows that SQL Server's sys.types has, such
            // as sysname, sql_variant and datetimeoffset, are missing here.
            StringBuilder types = new StringBuilder();
            foreach (object[] t in mTypes)
            {
                types.Append(types.Length == 0 ? "select " : " union all select ");
                types.AppendFormat(CultureInfo.InvariantCulture, "'{0}', {1}, {1}, {2}, {3}, {4}, 0, 4, 1", t);
            }
            // sys_indexes has rows only for an autoincrement table's key (index_id 1) and for
            // SQLite indexes (index_id seq + 2), so a table with neither gets no row. SQL Server
            // gives every table either an index_id 0 heap row or an index_id 1 clustered row.
            return new List<string[]>
            {
                new[] { "sysobjects", "name sysname, id int, xtype char(2), uid smallint, parent_obj int, type char(2)",
                    "select m.name, m.rowid, case m.type when 'table' then 'U' else 'V' end, 1, 0, case m.type when 'table' then 'U' else 'V' end from " + Objects },
                new[] { "sys_objects", ObjectColumns,
                    "select m.name, m.rowid, 1, 0, case m.type when 'table' then 'U' else 'V' end, case m.type when 'table' then 'USER_TABLE' else 'VIEW' end, 0 from " + Objects },
                new[] { "sys_tables", ObjectColumns, "select * from __v_sys_objects where type = 'U'" },
                new[] { "sys_views", ObjectColumns, "select * from __v_sys_objects where type = 'V'" },
                new[] { "sys_schemas", "name sysname, schema_id int", "select 'dbo', 1" },
                new[] { "sys_sql_modules", "object_id int, definition nvarchar(2147483647)", "select m.rowid, " + ViewText + " from main.sqlite_master m where m.type = 'view'" },
                new[] { "sys_types", "name sysname, system_type_id tinyint, user_type_id int, max_length smallint, precision tinyint, scale tinyint, " +
                    "is_user_defined bit, schema_id int, is_nullable bit", types.ToString() },
                new[] { "sys_columns", ColumnColumns,
                    "select m.rowid, p.name, p.cid + 1, sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'id'), sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'id'), sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'length'), " +
                    "sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'precision'), sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'scale'), case when p.\"notnull\" = 1 or p.pk = 1 then 0 else 1 end, " +
                    "case when p.pk = 1 and upper(p.type) = 'INTEGER' then 1 else 0 end, 0, " +
                    "case when p.dflt_value is null then 0 else m.rowid * 1000 + p.cid + 1 end, " +
                    "case when sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'chars') is null then null else 'Chinese_PRC_CI_AS' end from " + Columns },
                new[] { "sys_identity_columns", ColumnColumns, "select * from __v_sys_columns where is_identity = 1" },
                new[] { "sys_indexes", "object_id int, name sysname, index_id int, type tinyint, type_desc nvarchar(60), is_unique bit, " +
                    "is_primary_key bit, is_unique_constraint bit",
                    "select m.rowid, pkname(m.sql, m.name), 1, 1, 'CLUSTERED', 1, 1, 0 " +
                    "from main.sqlite_master m where m.type = 'table' and m.sql like '%autoincrement%' union all " +
                    "select m.rowid, il.name, il.seq + 2, case when x.sql like '%/*CL*/%' then 1 else 2 end, " +
                    "case when x.sql like '%/*CL*/%' then 'CLUSTERED' else 'NONCLUSTERED' end, il.\"unique\", " +
                    "case when x.sql like '%/*PK%' then 1 else 0 end, case when x.sql like '%/*UQ%' then 1 else 0 end " +
                    "from main.sqlite_master m join pragma_index_list(m.name) il join main.sqlite_master x on x.type = 'index' and x.name = il.name " +
                    "where m.type = 'table' and m.name not like 'sqlite_%'" },
                new[] { "sys_index_columns", "object_id int, index_id int, index_column_id int, column_id int, key_ordinal tinyint, " +
                    "is_descending_key bit, is_included_column bit",
                    "select m.rowid, 1, 1, p.cid + 1, 1, 0, 0 " +
                    "from main.sqlite_master m join pragma_table_info(m.name) p where m.type = 'table' and m.sql like '%autoincrement%' and p.pk = 1 union all " +
                    "select m.rowid, il.seq + 2, ii.seqno + 1, ii.cid + 1, ii.seqno + 1, ii.\"desc\", 0 " +
                    "from main.sqlite_master m join pragma_index_list(m.name) il join pragma_index_xinfo(il.name) ii " +
                    "where m.type = 'table' and m.name not like 'sqlite_%' and ii.\"key\" = 1 union all " +
                    "select m.rowid, il.seq + 2, 1000 + instr(lower(x.sql), lower('/*inc[' || p.name || ']*/')), p.cid + 1, 0, 0, 1 " +
                    "from main.sqlite_master m join pragma_index_list(m.name) il join main.sqlite_master x on x.type = 'index' and x.name = il.name " +
                    "join pragma_table_info(m.name) p where m.type = 'table' and m.name not like 'sqlite_%' " +
                    "and instr(lower(x.sql), lower('/*inc[' || p.name || ']*/')) > 0" },
                new[] { "sys_key_constraints", "name sysname, object_id int, schema_id int, parent_object_id int, type char(2), type_desc nvarchar(60), unique_index_id int",
                    "select name, object_id * 100 + index_id, 1, object_id, case when is_primary_key = 1 then 'PK' else 'UQ' end, " +
                    "case when is_primary_key = 1 then 'PRIMARY_KEY_CONSTRAINT' else 'UNIQUE_CONSTRAINT' end, index_id " +
                    "from __v_sys_indexes where is_primary_key = 1 or is_unique_constraint = 1" },
                new[] { "sys_default_constraints", "name sysname, object_id int, schema_id int, parent_object_id int, parent_column_id int, " +
                    "definition nvarchar(2147483647), type char(2)",
                    "select defaultname(m.sql, p.name, m.name), m.rowid * 1000 + p.cid + 1, 1, m.rowid, p.cid + 1, sqldefault(p.dflt_value), 'D' " +
                    "from main.sqlite_master m join pragma_table_info(m.name) p where m.type = 'table' and m.name not like 'sqlite_%' and p.dflt_value is not null" },
                new[] { "INFORMATION_SCHEMA_TABLES", "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME sysname, TABLE_TYPE varchar(10)",
                    "select " + name + ", 'dbo', m.name, case m.type when 'table' then 'BASE TABLE' else 'VIEW' end from " + Objects },
                new[] { "INFORMATION_SCHEMA_VIEWS", "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME sysname, " +
                    "VIEW_DEFINITION nvarchar(4000), CHECK_OPTION varchar(7), IS_UPDATABLE varchar(2)",
                    "select " + name + ", 'dbo', m.name, " + ViewText + ", 'NONE', 'NO' from main.sqlite_master m where m.type = 'view'" },
                new[] { "INFORMATION_SCHEMA_COLUMNS", "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME sysname, COLUMN_NAME sysname, " +
                    "ORDINAL_POSITION int, COLUMN_DEFAULT nvarchar(4000), IS_NULLABLE varchar(3), DATA_TYPE nvarchar(128), CHARACTER_MAXIMUM_LENGTH int, " +
                    "CHARACTER_OCTET_LENGTH int, NUMERIC_PRECISION tinyint, NUMERIC_SCALE int, DATETIME_PRECISION smallint, COLLATION_NAME sysname",
                    "select " + name + ", 'dbo', m.name, p.name, p.cid + 1, sqldefault(p.dflt_value), " +
                    "case when p.\"notnull\" = 1 or p.pk = 1 then 'NO' else 'YES' end, sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'name'), sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'chars'), " +
                    "sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'octets'), sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'numprecision'), sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'numscale'), sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'dtprecision'), " +
                    "case when sqltype(ifnull(identitytype(m.sql, p.name, p.type), p.type), 'chars') is null then null else 'Chinese_PRC_CI_AS' end from " + Columns },
                new[] { "INFORMATION_SCHEMA_TABLE_CONSTRAINTS", "CONSTRAINT_CATALOG nvarchar(128), CONSTRAINT_SCHEMA nvarchar(128), CONSTRAINT_NAME sysname, " +
                    "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME sysname, CONSTRAINT_TYPE varchar(11)",
                    "select " + name + ", 'dbo', k.name, " + name + ", 'dbo', o.name, case k.type when 'PK' then 'PRIMARY KEY' else 'UNIQUE' end " +
                    "from __v_sys_key_constraints k join __v_sys_objects o on o.object_id = k.parent_object_id" },
                new[] { "INFORMATION_SCHEMA_KEY_COLUMN_USAGE", "CONSTRAINT_CATALOG nvarchar(128), CONSTRAINT_SCHEMA nvarchar(128), CONSTRAINT_NAME sysname, " +
                    "TABLE_CATALOG nvarchar(128), TABLE_SCHEMA nvarchar(128), TABLE_NAME sysname, COLUMN_NAME sysname, ORDINAL_POSITION int",
                    "select " + name + ", 'dbo', i.name, " + name + ", 'dbo', o.name, c.name, ic.key_ordinal from __v_sys_indexes i " +
                    "join __v_sys_index_columns ic on ic.object_id = i.object_id and ic.index_id = i.index_id " +
                    "join __v_sys_columns c on c.object_id = ic.object_id and c.column_id = ic.column_id " +
                    "join __v_sys_objects o on o.object_id = i.object_id where i.is_primary_key = 1 or i.is_unique_constraint = 1" },
            };
        }

        /// <summary>Fixed tables: the databases list (filled by the server) and the DMVs that DbDiag reads.</summary>
        public static readonly string[] Fixed =
        {
            "create temp table sys_databases (name sysname, database_id int)",
            "create temp table sys_dm_os_wait_stats (wait_type nvarchar(60), waiting_tasks_count bigint, wait_time_ms bigint, " +
            "max_wait_time_ms bigint, signal_wait_time_ms bigint)",
            "insert into sys_dm_os_wait_stats values ('SLEEP_TASK', 100, 50000, 100, 1000), ('LAZYWRITER_SLEEP', 100, 40000, 1000, 500), " +
            "('CXPACKET', 50, 3000, 100, 300), ('WRITELOG', 20, 200, 30, 10), ('PAGEIOLATCH_SH', 10, 100, 20, 5)",
            "create temp table sys_dm_os_performance_counters (object_name nchar(128), counter_name nchar(128), instance_name nchar(128), " +
            "cntr_value bigint, cntr_type int)",
            "insert into sys_dm_os_performance_counters values ('SQLServer:Buffer Manager', 'Page life expectancy', '', 86400, 65792), " +
            "('SQLServer:Wait Statistics', 'Network IO waits', 'Average wait time (ms)', 0, 65792)",
        };

        private static object[] TypeRow(string declared, out int length, out int precision, out int scale, out bool max)
        {
            string type = declared ?? string.Empty;
            length = precision = scale = -1;
            max = false;
            int paren = type.IndexOf('(');
            if (paren >= 0)
            {
                string[] args = type.Substring(paren + 1).TrimEnd(')', ' ').Split(',');
                max = args[0].Trim().Equals("max", StringComparison.OrdinalIgnoreCase);
                int.TryParse(args[0].Trim(), out length);
                precision = length;
                if (length >= int.MaxValue / 2)
                    max = true;
                if (args.Length > 1)
                    int.TryParse(args[1].Trim(), out scale);
                type = type.Substring(0, paren);
            }
            // float(n) stays float with precision 53 whatever n is, while SQL Server turns
            // float(1) through float(24) into real.
            type = type.Trim().ToLowerInvariant();
            if (type == "integer")
                type = "int";
            foreach (object[] row in mTypes)
                if ((string)row[0] == type)
                    return row;
            return null;
        }

        [SqliteFunction(Name = "sqltype", Arguments = 2, FuncType = FunctionType.Scalar)]
        public sealed class SqlType : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                int length, precision, scale;
                bool max;
                object[] row = TypeRow(args[0] as string, out length, out precision, out scale, out max);
                if (row == null)
                    return null;
                string name = (string)row[0];
                bool chars = name.EndsWith("char") || name == "text" || name == "ntext";
                bool binary = name.EndsWith("binary") || name == "image";
                bool unicode = name.StartsWith("n");
                bool numeric = name == "decimal" || name == "numeric";
                int defaultLength = name == "text" || name == "ntext" || name == "image" ? int.MaxValue / (unicode ? 2 : 1) : 1;
                int n = max ? -1 : length > 0 ? length : defaultLength;
                switch ((string)args[1])
                {
                    case "name":
                        return name;
                    case "id":
                        return (long)(int)row[1];
                    case "length":
                        if (chars || binary)
                            return (long)(n < 0 || n >= int.MaxValue / 2 ? -1 : unicode ? n * 2 : n);
                        if (numeric)
                            return (long)(precision <= 0 ? 9 : precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17);
                        return (long)(int)row[2];
                    case "precision":
                        return (long)(numeric ? (precision > 0 ? precision : 18) : chars || binary ? 0 : (int)row[3]);
                    case "scale":
                        return (long)(numeric ? (scale > 0 ? scale : 0) : chars || binary ? 0 : (int)row[4]);
                    case "chars":
                        return chars || binary ? (object)(long)n : null;
                    case "octets":
                        return chars || binary ? (object)(long)(n < 0 ? -1 : unicode && n < int.MaxValue / 2 ? n * 2 : n) : null;
                    case "numprecision":
                        if (numeric)
                            return (long)(precision > 0 ? precision : 18);
                        return name.EndsWith("int") || name == "float" || name == "real" || name.EndsWith("money") ? (object)(long)(int)row[3] : null;
                    case "numscale":
                        if (numeric)
                            return (long)(scale > 0 ? scale : 0);
                        return name.EndsWith("int") || name.EndsWith("money") ? (object)(long)(int)row[4] : null;
                    // Declared fractional seconds are ignored here: datetime2(3) or time(0) still
                    // reports 7, and sys_columns precision and scale come from the mTypes row. SQL
                    // Server reports the scale the column was declared with.
                    case "dtprecision":
                        return name.Contains("date") || name == "time" ? (object)(long)(name == "datetime" ? 3 : name == "smalldatetime" || name == "date" ? 0 : 7) : null;
                }
                return null;
            }
        }

        // The SQL Server type of an identity column, kept as a comment after INTEGER in the CREATE TABLE text.
        [SqliteFunction(Name = "identitytype", Arguments = 3, FuncType = FunctionType.Scalar)]
        public sealed class IdentityType : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (!"INTEGER".Equals(args[2] as string, StringComparison.OrdinalIgnoreCase))
                    return null;
                return Find(Convert.ToString(args[0], CultureInfo.InvariantCulture), Convert.ToString(args[1], CultureInfo.InvariantCulture));
            }

            public static string Find(string tableSql, string column)
            {
                Match m = Regex.Match(tableSql ?? string.Empty, @"(\[" + Regex.Escape(column) + @"\]|\b" + Regex.Escape(column) + @"\b)\s+INTEGER\s+/\*(\w+)\*/", RegexOptions.IgnoreCase);
                return m.Success ? m.Groups[2].Value : null;
            }
        }

        // The name of the identity column's PK constraint, kept in the CREATE TABLE text.
        [SqliteFunction(Name = "pkname", Arguments = 2, FuncType = FunctionType.Scalar)]
        public sealed class PkName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                Match m = Regex.Match(Convert.ToString(args[0], CultureInfo.InvariantCulture), @"constraint\s+(\[[^\]]+\]|\w+)\s+primary\s+key", RegexOptions.IgnoreCase);
                // A primary key declared without a constraint name gets PK_ plus the table name.
                // SQL Server instead generates a name ending in a random hexadecimal suffix.
                return m.Success ? m.Groups[1].Value.Trim('[', ']') : "PK_" + args[1];
            }
        }

        // The name of a column's default constraint, kept in the CREATE TABLE / ADD COLUMN text.
        [SqliteFunction(Name = "defaultname", Arguments = 3, FuncType = FunctionType.Scalar)]
        public sealed class DefaultName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string sql = Convert.ToString(args[0], CultureInfo.InvariantCulture);
                string col = Regex.Escape(Convert.ToString(args[1], CultureInfo.InvariantCulture));
                Match m = Regex.Match(sql, @"(\[" + col + @"\]|\b" + col + @"\b)[^,]*?constraint\s+(\[[^\]]+\]|\w+)\s+default", RegexOptions.IgnoreCase);
                // A default without a constraint name gets DF_, the table name and the column
                // name. SQL Server instead generates a name ending in a random hexadecimal suffix.
                return m.Success ? m.Groups[2].Value.Trim('[', ']') : "DF_" + args[2] + "_" + args[1];
            }
        }

        // SQL Server shows defaults in parentheses: ((0)), ('text'), (getdate()).
        [SqliteFunction(Name = "sqldefault", Arguments = 1, FuncType = FunctionType.Scalar)]
        public sealed class SqlDefault : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull)
                    return null;
                string v = Regex.Replace(Convert.ToString(args[0], CultureInfo.InvariantCulture).Trim(), @"\s*([()])\s*", "$1");
                while (v.StartsWith("(") && v.EndsWith(")") && SqlRewriter.Close(Token.Parse(v), 0) == Token.Parse(v).Count - 1)
                    v = v.Substring(1, v.Length - 2);
                double d;
                if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return "((" + v + "))";
                return "(" + v + ")";
            }
        }
    }
}
