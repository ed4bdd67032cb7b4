/*
 * Maps .NET values to SqlDbType and SqlException objects to SqlUtilException for the SQL Server
 * helper. ToDbType decides the type from the value's TypeCode, with NVarChar as the fallback.
 * FillParam uses it when a placeholder carries no type name. WrapException gives every wrapped
 * exception a SqlUtilError from ParseError, with SqlClient and sqlserver fixed as provider and
 * DBMS. SetParameterDbType and TimeoutConfigName are members of the service contract.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Rallevex.Utils.Data {
    /// <summary>
    /// 负责处理从.Net数据类型到数据的转换。
    /// </summary>
    public sealed class SqlUtilService : ISqlUtilService<SqlDbType, SqlParameter, SqlException> {

        /// <summary>
        /// Fallback type used by FillParam for malformed names and by ToDbType for values with no
        /// direct mapping.
        /// </summary>
        internal static SqlDbType DefaultDbType {
            get {
                return SqlDbType.NVarChar;
            }
        }
        
        #region ISqlUtilService<SqlDbType, SqlParameter, SqlException> 成员

        /// <summary>
        /// 依据.Net类型，转换为数据库类型
        /// </summary>
        /// <param name="value">类型的实例，可以为null，此时返回默认的数据库类型</param>
        public SqlDbType ToDbType(object value) {
            // Convert.GetTypeCode(null) returns Empty, so null maps to NVarChar; char and unsigned
            // values also get NVarChar, and 5u is later written as N'5'.
            switch (Convert.GetTypeCode(value)) {
            case TypeCode.Boolean:
                return SqlDbType.Bit;
            case TypeCode.Byte:
                return SqlDbType.TinyInt;
            case TypeCode.DateTime:
                return SqlDbType.DateTime;
            case TypeCode.Empty:
            case TypeCode.DBNull:
            case TypeCode.Char:
            case TypeCode.SByte:
            case TypeCode.UInt16:
            case TypeCode.UInt32:
            case TypeCode.UInt64:
                return DefaultDbType;
            case TypeCode.Decimal:
                return SqlDbType.Decimal;
            case TypeCode.Double:
                return SqlDbType.Float;
            case TypeCode.Int16:
                return SqlDbType.SmallInt;
            case TypeCode.Int32:
                return SqlDbType.Int;
            case TypeCode.Int64:
                return SqlDbType.BigInt;
            case TypeCode.Single:
                return SqlDbType.Real;
            case TypeCode.String:
                return SqlDbType.NVarChar;
            case TypeCode.Object:
                // Of Object values only byte[] and Guid are mapped; any other value falls through
                // to the failure below.
                if (value is byte[]) return SqlDbType.Binary;
                if (value is Guid) return SqlDbType.UniqueIdentifier;
                break;
            }
            // value cannot be null here, since null takes the Empty branch and returns first.
            PCheck.Fail("SqlUtil: 不支持的数据类型，无法确定对应的SqlDbType ('{0}')", value.GetType().Name);
            return DefaultDbType;
        }

        public string TimeoutConfigName {
            // A fixed setting name; this file only returns it.
            get { return "SqlUtilCommandTimeOut"; }
        }

        public void SetParameterDbType(SqlParameter parameter, SqlDbType dbType) {
            parameter.SqlDbType = dbType;
        }

        /// <summary>
        /// 创建SqlUtil专用的异常。
        /// </summary>
        public SqlUtilException WrapException(SqlException e) {
            // The category comes from the SqlException number via ParseError.
            return new SqlUtilException(e.Message, ParseError(e), e, DbProviderType.SqlClient, DbmsType.sqlserver);
        }

        // 返回SqlUtil内置的SqlUtilError错误类型
        private static SqlUtilError ParseError(SqlException sqlException) {
            // 2601 and 2627 map to duplicateKey, 911 and 3701 to dbnotexist; any other number is
            // written to Debug output and becomes unknow.
            switch (sqlException.Number) {
                case 2601:
                case 2627:
                    return SqlUtilError.duplicateKey;
                case 911:
                case 3701:
                    return SqlUtilError.dbnotexist;
            }
            System.Diagnostics.Debug.WriteLine("无法解析下面的SqlException，错误号：" + sqlException.Number, "SqlUtilException.ParseSqlException");
            return SqlUtilError.unknow;
        }

        #endregion


    }
}
