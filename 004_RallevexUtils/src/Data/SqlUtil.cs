/*
 * Specializes the generic base helper for SQL Server, and also builds SQL with literal values in
 * place of parameters. Instance methods work on the helper's Current context. The static
 * S-prefixed twins open a temporary connection, wrap it in a Context with no transaction, and call
 * the same private do-helpers. Any SqlException thrown in those helpers is rethrown through
 * mService.WrapException. FillParam and its overload fill placeholders with literals produced by
 * formatSqlParam. Osql splits a script at GO separators and raises OsqlProgress once for each
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Rallevex.Utils.Data {
    /// <summary>
    /// Binds the generic base to the SqlClient connection, transaction, command, adapter, type,
    /// parameter and exception classes, with SqlUtilService as the type and exception mapper.
    /// </summary>
    public sealed class SqlUtil : BaseSqlUtil<SqlConnection, SqlTransaction, SqlCommand, SqlDataAdapter, SqlDbType, SqlParameter, SqlException, SqlUtilService> {
        /// <summary>
        /// Creates a SqlConnection from the string and passes it on to the connection constructor.
        /// </summary>
        public SqlUtil(string conString) : this(new SqlConnection(conString)) { }

        public SqlUtil(SqlConnection con) : base(con) { }
    	
        /// <summary>
        /// 获取服务器中的所有数据库名，实例方法，使用当前连接和事务
        /// </summary>
        public string[] GetDbsInServer() {
            validDisposed();
            return doGetDbsInServer(Current);
        }

        /// <summary>
        /// 获取当前数据库中的所有表名
        /// </summary>
        /// <param name="kind">需要获取的表的类型</param>
        public string[] GetTablesInDb(TableKind kind) {
            validDisposed();
            return doGetTablesInDb(Current, kind);
        }

        /// <summary>
        /// 在当前连接/事务上下文中执行单个OSql脚本（SQLServer自带的osql.exe执行语句的时的
        /// 语法）。执行过程中使用GO进行分句，多条SQL顺序执行，任何一条出错都会退出执行。
        /// </summary>
        /// <param name="sql">要执行的SQL脚本，可以包含多条以GO分隔的SQL语句。</param>
        public void Osql(string sql) {
            validDisposed();
            // Passes this as the executor so that OsqlProgress fires; SOsql passes null and raises
            // no events.
            doOSql(Current, sql, this);
        }

        /// <summary>
        /// 依据连接字符串，获取服务器中的所有数据库名，使用一个临时的连接进行处理。
        /// </summary>
        public static string[] SGetDbsInServer(string conString) {
            // The connection is opened here and disposed when the using block ends, also when the
            // helper throws; the Context carries a null transaction.
            using (var con = new SqlConnection(conString)) {
                con.Open();
                return doGetDbsInServer(new Context(con, null));
            }
        }

        /// <summary>
        /// 依据连接字符串获取当前数据库中的所有表名，使用一个临时的连接
        /// </summary>
        /// <param name="conString">数据库连接字符串</param>
        /// <param name="kind">要获取的表的类型</param>
        public static string[] SGetTablesInDb(string conString, TableKind kind) {
            using (var con = new SqlConnection(conString)) {
                con.Open();
                return doGetTablesInDb(new Context(con, null), kind);
            }
        }

        /// <summary>
        /// 依据连接动态构建一个临时的连接，执行并关闭连接。
        /// </summary>
        /// <param name="conString">连接字符串</param>
        /// <param name="sql">要执行的SQL脚本，参考Osql()方法</param>
        public static void SOsql(string conString, string sql) {
            // Same pattern as SGetDbsInServer, but with no executor, so no progress events are
            // raised.
            using (var con = new SqlConnection(conString)) {
                con.Open();
                doOSql(new Context(con, null), sql, null);
            }
        }

        /// <summary>
        /// 为了执行一条带参数的SQL语句，本方法把SQL语句中的参数进行替换。
        /// SQL语句中可以含有动态的参数，通过%1, %2, %3, ..., %n(1<=n<=9)进行引用，需要在
        /// 填充参数时生成转换后的SQL，这样后续的执行方法就可以直接处理SQL，而不需要考虑动态参数。
        /// 动态参数转换时，需要指定参数名称以及参数类型，参数的名称通过paramList指定，例如"%1;%2;%3;%4"。
        /// 通过类型转换指定参数的类型（需要先转换为对应的字符串形式），通过字符串"int"、"int[]"等表示，
        /// 如果省略了类型，则根据参数值推断数据库类型，如果类型名称不正确，则默认为nvarchar类型。
        /// 类型名称大小写不敏感，可以使用.Net 类型名称和数据库类型名称。
        /// paramList不能包含空格，请使用分号分割多个动态参数名称，可选的类型信息通过逗号在参数名称之后指定。
        /// 基本的类型对应关系如下：
        /// Byte     单字节,     tinyint
        /// Int16    双字节,     smallint,int2
        /// Int32    四字节,     int,int4
        /// Int64    八字节,     bigint,int8
        /// Single   单精度浮点, real,float4
        /// Double   双精度浮点, float,double,float8
        /// Decimal  定点数     decimal,numeric
        /// String   字符串     char,nchar,varchar,nvarchar,text,ntext,
        /// DateTime 日期和时间 datetime,smalldatetime
        /// Guid     全局唯一ID uniqueidentifier
        /// Binary   二进制数据 binary[n],varbinary[n],image[n]
        /// 
        /// 从v1.8.1开始，paramList中的参数位置，不再强制要求与sqlParams中的参数位置一致，现在
        /// 通过参数名称，也就是%{Digit}来进行匹配，这时只需要保证两者的数量一致即可，不过推荐
        /// 还是保证参数的位置一致。
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="paramList">动态参数列表，用分号(;)分割</param>
        /// <param name="sqlParams">动态参数列表，如果比使用的参数少将会导致错误</param>
        /// <returns>转换后的SQL语句，后续可以通过ExecuteXXX直接执行</returns>
        public static string FillParam(string sql, string paramList, params object[] sqlParams) {
            DebugUtil.CheckSafe();
            PCheck.Assert(paramList.IndexOf(' ')==-1, "paramList中不能包含空格");
            CheckRelease.Fire();
            // An empty paramList returns sql unchanged before the count check runs, so any
            // sqlParams are ignored.
            if (paramList.Length == 0) return sql;
            var ret = new StringBuilder(sql);
            var pnames = paramList.Split(';');
            PCheck.Assert(pnames.Length == sqlParams.Length, "SqlUtil: 动态参数的参数名称和实际参数的数量不一致(sql/paramList: '{0}'/'{1}')", sql, paramList);
            // Sorts names and values together in descending ordinal order of the name part, so
            // longer names are replaced first; for "%1;%11" with values a, b the order becomes
            // "%11"→b, then "%1"→a.
            Array.Sort(pnames, sqlParams, 0, sqlParams.Length, new FillParamComparer());
            for (int i = 0; i < pnames.Length; i++) {
                string pname = pnames[i];
                var segs = pname.Split(',');
                PCheck.IsTrue(segs.Length > 0, "SqlUtil查询参数格式不正确'{0}'", paramList);
                SqlDbType dbType;
                // One segment means the type is inferred from the value; "name,type" parses the
                // given type; more segments fall back to NVarChar after PCheck.Fail.
                if (segs.Length == 1) {
                    dbType = mService.ToDbType(sqlParams[i]);
                } else if (segs.Length == 2) {
                    dbType = ParseDbType(segs[1]);
                } else {
                    dbType = SqlUtilService.DefaultDbType;
                    PCheck.Fail("SqlUtil查询参数格式不正确'{0}'", paramList);
                }
                var real = formatSqlParam(dbType, sqlParams[i]);
                // StringBuilder.Replace replaces every occurrence of the name anywhere in the SQL
                // text.
                ret.Replace(segs[0], real);
            }
            return ret.ToString();
        }

        /// <summary>
        /// Orders "name[,type]" entries by the name part only, reversed, so a name that is a prefix
        /// of another sorts after it.
        /// </summary>
        private sealed class FillParamComparer : IComparer<string> {
            public int Compare(string x, string y) {
                char[] splits = new char[] { ',' };
                // 按参数名称逆序排列，这样较长的名称会先被替换
                // 主要用于替换SQL的内容的时候，用%11和%1进行替换的情况
                var xName = x.Split(splits)[0];
                var yName = y.Split(splits)[0];
                return -string.CompareOrdinal(xName, yName);
            }
        }
        
        public static string FillParam(string sql, IEnumerable<SqlParameter> parameters) {
            var ret = new StringBuilder(sql);
            // 替换时的顺序是反向的，先替换名称位置较后的@p2，再替换@p1
            foreach(var p in parameters.Reverse()) {
                var dbType = p.SqlDbType;
                var real = formatSqlParam(dbType, p.Value);
                ret.Replace(p.ParameterName, real);
            }
            return ret.ToString();
        }

        /// <summary>
        /// Turns one value into a SQL literal text for the given type; null and DBNull give NULL
        /// whatever the type.
        /// </summary>
        private static string formatSqlParam(SqlDbType dbType, object value) {
            if (value == DBNull.Value || value == null) return "NULL";
            switch (dbType) {
            case SqlDbType.BigInt:
            case SqlDbType.Int:
            case SqlDbType.SmallInt:
            case SqlDbType.TinyInt:
                // Every integer type goes through long, so a bool or a numeric string is also
                // accepted if Convert can change it.
                return Convert.ChangeType(value, typeof(long)).ToString();
            case SqlDbType.Decimal:
                // Multiplying by 1.0M adds one digit of scale, so 5 becomes "5.0"; the invariant
                // culture keeps '.' as the separator.
                return (Convert.ToDecimal(value, CultureInfo.InvariantCulture) * 1.0M).ToString(CultureInfo.InvariantCulture);
            case SqlDbType.Float:
            case SqlDbType.Money:
            case SqlDbType.Real:
            case SqlDbType.SmallMoney:
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            case SqlDbType.Binary:
            case SqlDbType.Image:
            case SqlDbType.VarBinary:
                // The value must be a byte[]; any other type throws InvalidCastException.
                return Converter.BytesToHexString((byte[])value);
            case SqlDbType.Bit:
                return (bool)Convert.ChangeType(value, typeof(bool)) ? "1" : "0";
            case SqlDbType.NChar:
            case SqlDbType.NText:
            case SqlDbType.NVarChar:
                // Unicode types get an N prefix and single quotes are doubled: O'Neil becomes
                // N'O''Neil'.
                return "N'" + value.ToString().Replace("'", "''") + "'";
            case SqlDbType.Char:
            case SqlDbType.Text:
            case SqlDbType.VarChar:
                return "'" + value.ToString().Replace("'", "''") + "'";
            case SqlDbType.DateTime:
            case SqlDbType.SmallDateTime:
            case SqlDbType.Timestamp:
                // Accepts anything Convert can change into a DateTime, including date strings in
                // the current culture.
                var dt = (DateTime)Convert.ChangeType(value, typeof(DateTime));
                return Converter.ToSqlDateTimeConstant(dt);
            case SqlDbType.UniqueIdentifier:
                // Unboxes directly, so only a Guid value works here; a Guid string throws
                // InvalidCastException.
                var guid = (Guid)value;
                return '\'' + guid.ToString() + '\'';
            case SqlDbType.Variant:
                // Variant values are written out unquoted, exactly as ToString gives them.
                return value.ToString();
            default:
                // Any other type trips Debug.Fail in debug builds and returns this message text in
                // place of a literal.
                System.Diagnostics.Debug.Fail("不支持的sql数据类型");
                return ("不支持的sql数据类型");
            }
        }

        /// <summary>
        /// 数据库操作器的类型，返回SqlClient
        /// </summary>
        public override DbProviderType DbProvider {
            get { return DbProviderType.SqlClient; }
        }

        /// <summary>
        /// 数据库服务器类型，返回DbmsType.sqlserver
        /// </summary>
        public override DbmsType DBMS {
            get { return DbmsType.sqlserver; }
        }

        /// <summary>
        /// SqlException number 3903 from the base rollback is swallowed; any other number is
        /// wrapped and rethrown.
        /// </summary>
        internal override void SafeRollback() {
            try {
                base.SafeRollback();
            } catch (SqlException e) {
                if (e.Number != 3903) throw mService.WrapException(e);
            }
        }

        // 获取数据库中的表
        private static string[] doGetTablesInDb(Context context, TableKind tableKind) {
            DebugUtil.CheckSafe();
            CheckRelease.Fire();
            // Builds the quoted list that sp_tables takes for @table_type, e.g. userTable|view
            // gives "'TABLE','VIEW'"; with no flags set it stays empty.
            var tables = new StringBuilder();
            if ((tableKind & TableKind.userTable) != 0) {
                tables.Append("'TABLE'");
            }
            if ((tableKind & TableKind.systemTable) != 0) {
                tables.Append(tables.Length > 0 ? "," : string.Empty).Append("'SYSTEM TABLE'");
            }
            if ((tableKind & TableKind.view) != 0) {
                tables.Append(tables.Length > 0 ? "," : string.Empty).Append("'VIEW'");
            }
            try {
                // Calls sp_tables as a stored procedure on the context's connection and
                // transaction, keeping only tables whose TABLE_OWNER is exactly "dbo".
                using(SqlCommand cmd = new SqlCommand("sp_tables", context.Connection, context.Transaction)) {
                    using (PerfBench(context.Connection, "GetTablesInDb")) {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new SqlParameter("@table_type", SqlDbType.VarChar, 30,
                            ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Default, tables.ToString()));
                        var retTables = new List<string>();
                        using (SqlDataReader r = cmd.ExecuteReader()) {
                            while (r.Read()) {
                                if ((string)r["TABLE_OWNER"] == "dbo") {
                                    retTables.Add((string)r["TABLE_NAME"]);
                                }
                            }
                        }
                        return retTables.ToArray();
                    }
                }
            } catch (SqlException e) {
                throw mService.WrapException(e);
            }
        }

        /// <summary>
        /// Reads the name column of sys.databases through doExecuteReader, one row per database, in
        /// the order returned.
        /// </summary>
        private static string[] doGetDbsInServer(Context context) {
            DebugUtil.CheckSafe();
            CheckRelease.Fire();
            try {
                using (PerfBench(context.Connection, "GetDbsInServer")) {
                    using (var r = doExecuteReader(context, "select name from sys.databases", string.Empty)) {
                        var list = new List<string>();
                        while (r.Read()) {
                            list.Add(((string)r[0]));
                        }
                        return list.ToArray();
                    }
                }
            } catch (SqlException e) {
                throw mService.WrapException(e);
            }
        }

        /// <summary>
        /// Runs a script split on GO; executor is null for the static path and is used only to
        /// raise progress.
        /// </summary>
        private static void doOSql(Context context, string sql, SqlUtil executor) {
            DebugUtil.CheckSafe();
            CheckRelease.Fire();
            try {
                System.Diagnostics.Debug.WriteLine("Execute osql, dump omit.", "SqlUtil");
                // The split pattern needs whitespace after "go", so a trailing newline lets a
                // final GO match; the match also takes the whitespace around it.
                if (!sql.EndsWith(Environment.NewLine)) sql += Environment.NewLine;
                // 根据GO分割脚本中的SQL语句
                var sqls = System.Text.RegularExpressions.Regex.Split(sql,
                    @"\sgo\s",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
                // 执行SQL语句
                using (PerfBench(context.Connection, "Exec OSql sql statement omit")) {
                    // One command is reused and only its CommandText changes; the first failing
                    // statement throws, which stops the rest.
                    using(var cmd = GetCommand(context, string.Empty, string.Empty)) {
                        for (int i = 0; i < sqls.Length; i++) {
	                        // Progress is raised before empty segments are skipped, 1-based over
	                        // all segments: "a\nGO\nb" gives 1/2 and 2/2.
	                        if (executor != null) executor.OnOsqlProgress(new ProgressEventArgs(i + 1, sqls.Length, string.Empty));
                            if (sqls[i].Length == 0) continue;
                            cmd.CommandText = sqls[i];
                            cmd.ExecuteNonQuery();
                        }
                    }                    
                }
            } catch (SqlException e) {
                throw mService.WrapException(e);
            }
        }

        #region 事件 OsqlProgress 定义

        /// <summary>
        /// Osql方法的进度事件
        /// </summary>
        public event EventHandler<ProgressEventArgs> OsqlProgress;

        /// <summary>
        /// 触发 OsqlProgress 事件。
        /// </summary>
        /// <param name="e">ProgressEventArgs 事件对象。</param>
        private void OnOsqlProgress(ProgressEventArgs e) {
            // Copies the delegate so a handler removed on another thread cannot leave a null
            // between the check and the call.
            var handler = OsqlProgress;
            if (handler != null) handler(this, e);
        }

        #endregion

        #region enum TableKind

        /// <summary>
        /// Bit flags meant to be combined, e.g. userTable | view = 0x05; doGetTablesInDb tests each
        /// bit on its own.
        /// </summary>
        [Flags()]
        public enum TableKind {
            userTable = 0x01,
            systemTable = 0x02,
            view = 0x04
        }

        #endregion
    }
}
