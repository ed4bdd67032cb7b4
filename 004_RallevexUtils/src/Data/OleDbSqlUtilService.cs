/*
 * Maps CLR values to OLE DB parameter types and supplies the OLE DB pieces that the generic
 * ISqlUtilService contract needs: parameter typing, the timeout configuration key and exception
 * wrapping.
 */
using System;
using System.Data.OleDb;

namespace Rallevex.Utils.Data
{
	public sealed class OleDbSqlUtilService  : ISqlUtilService<OleDbType, OleDbParameter, OleDbException>
	{
		/// <summary>
		/// Fallback type for values with no closer OLE DB match; Object, Char and DBNull all map to
		/// it.
		/// </summary>
		private static OleDbType DefaultDbType {
			get {
				return OleDbType.VarWChar;
			}
		}
		
		public OleDbType ToDbType (object value)
		{
			// Dispatches on Convert.GetTypeCode, so the choice follows the runtime type of value:
			// an int gives Int32 and maps to Integer, and a uint gives UInt32 and maps to
			// UnsignedInt.
			switch (Convert.GetTypeCode (value))
			{
				case TypeCode.Boolean:
					return OleDbType.Boolean;
				case TypeCode.Byte:
					return OleDbType.UnsignedTinyInt;
				case TypeCode.Object:
				case TypeCode.Char:
					return DefaultDbType;
				case TypeCode.DateTime:
					return OleDbType.Date;
				case TypeCode.DBNull:
					return DefaultDbType;
				case TypeCode.Decimal:
					return OleDbType.Decimal;
				case TypeCode.Double:
					return OleDbType.Double;
				case TypeCode.Int16:
					return OleDbType.SmallInt;
				case TypeCode.Int32:
					return OleDbType.Integer;
				case TypeCode.Int64:
					return OleDbType.BigInt;
				case TypeCode.SByte:
					return OleDbType.TinyInt;
				case TypeCode.Single:
					return OleDbType.Single;
				case TypeCode.String:
					return OleDbType.VarWChar;
				case TypeCode.UInt16:
					return OleDbType.UnsignedSmallInt;
				case TypeCode.UInt32:
					return OleDbType.UnsignedInt;
				case TypeCode.UInt64:
					return OleDbType.UnsignedBigInt;
				default:
					// Every named TypeCode except Empty has a case above, so only Empty reaches
					// here; the throw after Fail means no path falls out of the method without a
					// value.
					PCheck.Fail ("OleDbSqlUtil: 不支持的数据类型，无法确定对应的OleDbType ('{0}')", value.GetType().Name);
					throw new RallevexLibException ("Internal error: 015802b4-b93a-4521-b863-ce36f7b4c02c");
			}
		}
		
		public   string TimeoutConfigName {
			get {
				return "OleDbSqlUtilCommandTimeOut";
			}
		}
		
		public   void SetParameterDbType (OleDbParameter parameter, OleDbType dbType)
		{
			parameter.OleDbType = dbType;
		}
		
		public   SqlUtilException WrapException (OleDbException e)
		{
			// The DBMS behind an OLE DB provider is not known here, so the wrapper is tagged with
			// DbmsType.unknow.
			return new SqlUtilException (e, DbProviderType.OleDb, DbmsType.unknow);
		}
	}
}
