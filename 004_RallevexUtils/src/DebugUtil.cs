/*
 * Debug helpers for the data classes. Methods marked Conditional("DEBUG") are removed at the call
 * site, argument evaluation included, in builds without DEBUG. CheckSafe is empty, so its calls
 * have no effect even in debug builds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Reflection;

using Rallevex.Utils.Data;

namespace Rallevex.Utils {
    /// <summary>
    /// SQLUtil辅助的调试工具集合。
    /// </summary>
    public static class DebugUtil {
        /// <summary>
        /// 测试模式。
        /// </summary>
        public static bool IsTestMode;

        /// <summary>
        /// 检测输入的连接字符串是否可以连接，仅Debug模式下有效。
        /// </summary>
        [Conditional("DEBUG")]
        public static void AssertSqlConnection(string connectionString) {
            // Opens and closes a fresh connection just to prove the string works; only a
            // SqlException is turned into Debug.Fail.
            SqlConnection con = new SqlConnection(connectionString);
            try {
                con.Open();
                con.Close();
            } catch (SqlException e) {
                Debug.Fail("数据连接测试失败", e.Message + "\n连接字符串是" + connectionString);
            }
        }
        /// <summary>
        /// 检查输入的连接是否可以连接，仅Debug模式下有效。
        /// </summary>
        [Conditional("DEBUG")]
        public static void AssertSqlConnection(SqlConnection con) {
            // Checks that the connection is already open; it never opens it.
            Debug.Assert(con.State == ConnectionState.Open, "数据连接测试失败");
        }
        /// <summary>
        /// 获取程序集的版本号
        /// </summary>
        public static string GetAssemblyVersion(Assembly assembly) {
            // Location is empty for assemblies with no file on disk, such as ones loaded from
            // bytes; the version is read from the file itself.
            string loc = assembly.Location;
            if (loc.Length == 0) return string.Empty;
            return AssemblyName.GetAssemblyName(loc).Version.ToString();
        }

        /// <summary>
        /// Empty body, and calls to it vanish outside DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void CheckSafe() {
        }

        /// <summary>
        /// Starts as true and is changed only through Valid.
        /// </summary>
        private static bool m_valid = true;
        public static bool Valid { get { return m_valid; } set { m_valid = value; } }
    }
}
