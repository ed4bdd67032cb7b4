/*
 * Exception carrying a SqlUtilError category plus the provider and DBMS kind that raised it. The
 * general constructor takes any exception, uses its message and sets the category to unknow. The
 * detailed constructor sets all three fields, which are read-only afterwards. Serialization writes
 * the three values under fixed keys in GetObjectData, and the private constructor reads them back
 * under the same keys.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Rallevex.Utils.Data {
    /// <summary>
    /// SqlUtilDataBase类属性访问或操作中产生的错误，也包括SqlException的封装错误。
    /// </summary>
    [Serializable()]
    public sealed class SqlUtilException : RallevexLibException, IMultiDbEnabled {
        /// <summary>
        /// Set only by the constructors and never changed after.
        /// </summary>
        private readonly SqlUtilError m_dbError;
        private readonly DbProviderType m_dbProvider;
        private readonly DbmsType mDbms;

        /// <summary>
        /// 初始化SqlUtilException类的新实例
        /// </summary>
        /// <param name="e">数据库操作中产生的异常</param>
        /// <param name="provider">数据库操作器</param>
        /// <param name="dbms">数据库服务器类型</param>
        /// <remarks>需要使用provider判断操作器类型，然后使用实际操作器相关的类型解析出具体的异常情况内容</remarks>
        public SqlUtilException(Exception e, DbProviderType provider, DbmsType dbms) : this(
                e.Message, SqlUtilError.unknow, e, provider, dbms) {
        }

        /// <summary>
        /// 初始化SqlUtilException类的新实例
        /// </summary>
        /// <param name="msg">异常消息</param>
        /// <param name="dbError">数据库错误类型，该错误将在为Osql方法或自定义事务操作中使用，SQLUtil将无法返回更细化的表示方式。</param>
        /// <param name="e">发生的上一个异常</param>
        /// <param name="provider">数据库操作器</param>
        /// <param name="dbms">数据库服务器类型</param>
        /// <remarks>需要使用provider判断操作器类型，然后使用实际操作器相关的类型来描述dbError的内容</remarks>
        public SqlUtilException(string msg, SqlUtilError dbError, Exception e, DbProviderType provider, DbmsType dbms) : base(msg, e) {
            m_dbError = dbError;
            m_dbProvider = provider;
            mDbms = dbms;
        }

        /// <summary>
        /// 获取数据库产生的错误。
        /// </summary>
        public SqlUtilError DbError { get { return m_dbError; } }

        /// <summary>
        /// 数据库操作器的类型
        /// </summary>
        public DbProviderType DbProvider { get { return m_dbProvider; } }

        /// <summary>
        /// 数据库服务器类型
        /// </summary>
        public DbmsType DBMS {
            get { return mDbms; }
        }

        /// <exclude />
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo si, StreamingContext context) {
            // These key names must match the ones read in the private constructor; renaming either
            // side breaks deserialization.
            si.AddValue("DbError", DbError, typeof(SqlUtilError));
            si.AddValue("DbProvider", DbProvider, typeof(DbProviderType));
            si.AddValue("DBMS", mDbms, typeof(DbmsType));
            base.GetObjectData(si, context);
        }

        /// <summary>
        /// Deserialization constructor, called by the formatter; it restores the three fields
        /// written by GetObjectData.
        /// </summary>
        private SqlUtilException(SerializationInfo si, StreamingContext context)
            : base(si, context) {
            m_dbError = (SqlUtilError)si.GetValue("DbError", typeof(SqlUtilError));
            m_dbProvider = (DbProviderType)si.GetValue("DbProvider", typeof(DbProviderType));
            mDbms = (DbmsType)si.GetValue("DBMS", typeof(DbmsType));
        }
    }
}
