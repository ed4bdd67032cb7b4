/*
 * Describes a database column type in three provider vocabularies at once (generic DbType, SQL
 * Server SqlDbType, OleDbType) together with its .NET type descriptor, byte length, precision,
 * scale and nullability. The CreateDefault overloads build a filled-in instance from any one of
 * those four starting points by fixed switch tables. GetDbType then picks the member a given
 * provider needs. The classification properties (IsLong, IsFixed, IsBinType, IsCharType,
 * IsNumberType) are computed from the stored enums on every read. Length is also computed, so
 * Equals and GetHashCode see the reported length rather than the stored one.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Rallevex.Utils.TypeDescs;
namespace Rallevex.Utils.Data
{
    /// <summary>
    /// 存放一个数据库字段基本信息。类似于ADO.net里的MetaType类。
    /// </summary>
    public class MetaType : IEquatable<MetaType>
    {
        /// <summary>
        /// Resolves the .NET type to its descriptor through TypeDesc.Get, then hands everything to
        /// the descriptor-based constructor.
        /// </summary>
        public MetaType(DbType dbType, SqlDbType sqlDbType, OleDbType oleDbType, Type dotnetType, int length, byte precision, byte scale)
            : this(dbType, sqlDbType, oleDbType, TypeDesc.Get(dotnetType), length, precision, scale)
        { }
        
        /// <summary>
        /// Stores every argument as given, with no range checks. AllowNull is copied from the
        /// descriptor, so a null dotnetType fails here with a NullReferenceException.
        /// </summary>
        public MetaType(DbType dbType, SqlDbType sqlDbType, OleDbType oleDbType, ITypeDesc dotnetType, int length, byte precision, byte scale)
        {
            m_dbType = dbType;
            m_sqlDbType = sqlDbType;
            m_oleDbType = oleDbType;
            m_dotNetType = dotnetType;
            m_length = length;
            m_precision = precision;
            m_scale = scale;
            mAllowNull = dotnetType.AllowNull;
        }

        #region field & property
        System.Data.DbType m_dbType;

        public System.Data.DbType DbType
        {
            get { return m_dbType; }
            set { m_dbType = value; }
        }

        System.Data.SqlDbType m_sqlDbType;

        public System.Data.SqlDbType SqlDbType
        {
            get { return m_sqlDbType; }
            set { m_sqlDbType = value; }
        }

        System.Data.OleDb.OleDbType  m_oleDbType;

        public System.Data.OleDb.OleDbType OleDbType
        {
            get { return m_oleDbType; }
            set { m_oleDbType = value; }
        }
        
        /// <summary>
        /// The true initializer never survives construction, because both constructors end in the
        /// one that overwrites it from the descriptor. Afterwards it can be changed independently
        /// of DotNetType.
        /// </summary>
        bool mAllowNull = true;
        public bool AllowNull
        {
            get
            {
                return mAllowNull;
            }
            set
            {
                mAllowNull = value;
            }
        }

        /// <summary>
        /// 获得不同数据源的特定数据类型
        /// </summary>
        public object GetDbType(DbProviderType provider)
        {
            // Returns the matching enum boxed as object, so callers must cast to the provider's
            // own type. SQLite receives the generic DbType, and any other provider value throws
            // ApplicationException.
            switch (provider)
            {
                case DbProviderType.OleDb:
                    return OleDbType;
                case DbProviderType.SqlClient:
                    return SqlDbType;
                case DbProviderType.SQLite:
                    return DbType;
                default: throw new ApplicationException("不能识别的DbProviderType: " + provider + "请更新程序");
            }
        }
        ITypeDesc m_dotNetType;

        public ITypeDesc DotNetType
        {
            get { return m_dotNetType; }
            set { m_dotNetType = value; }
        }

        int m_length;

        public int Length
        {
            get
            {
                // Long types always report 16, whatever was stored. For example,
                // CreateDefault(SqlDbType.Image) stores Int32.MaxValue, yet Length reads 16. The
                // setter still writes m_length, which becomes visible again if SqlDbType is later
                // changed to a non-long type.
                if (IsLong)
                    //byte和sqlbyte之类的都写16
                    return 16;
                else
                    return m_length;
            }
            set { m_length = value; }
        }

        /// <summary>
        /// 是否定长字符串, Image, 及Binary版本, VarChar等都不能赋此值
        /// </summary>
        public bool IsFixed
        {
            get
            {
                // Only VarChar, NVarChar and VarBinary give false, so every other SqlDbType counts
                // as fixed. That includes Int, Text, Image and Binary: SqlDbType.Int gives true,
                // while NVarChar gives false.
                return SqlDbType != SqlDbType.VarChar && SqlDbType != SqlDbType.NVarChar && SqlDbType != SqlDbType.VarBinary;
            }

        }

        /// <summary>
        /// 是否长度不定的类型
        /// </summary>
        public bool IsLong
        {
            get
            {
                // Exactly three SQL Server types qualify. This check is what makes Length report
                // 16, and it looks at SqlDbType only, not DbType.
                return SqlDbType == SqlDbType.Text || SqlDbType == SqlDbType.NText || SqlDbType == SqlDbType.Image;
            }
        }

        byte m_precision;

        public byte Precision
        {
            get { return m_precision; }
            set { m_precision = value; }
        }

        byte m_scale;

        public byte Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }
        #endregion

        public bool IsBinType
        {
            get
            {
                // Binary, VarBinary, Image, Timestamp and LongVarBinary all map to DbType.Binary
                // in the factories, so all of them give true. Object-typed metas (IDispatch,
                // IUnknown, Variant) give false.
                return DbType == DbType.Binary;
            }
        }
        public bool IsCharType
        {
            get
            {
                // A .NET char maps to StringFixedLength in CreateDefault(ITypeDesc), so it counts
                // as a character type here.
                switch (DbType)
                {
                    case DbType.AnsiString:
                    case DbType.String:
                    case DbType.AnsiStringFixedLength:
                    case DbType.StringFixedLength:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsNumberType
        {
            get
            {
                // Currency and Boolean are not listed. A SqlDbType.Money meta (DbType.Currency)
                // therefore gives false, while a TypeKind.Money meta, which the descriptor factory
                // maps to DbType.Decimal, gives true.
                switch (DbType)
                {
                    case DbType.Byte:
                    case DbType.Decimal:
                    case DbType.Double:
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.Int64:
                    case DbType.SByte:
                    case DbType.Single:
                    case DbType.UInt16:
                    case DbType.UInt32:
                    case DbType.UInt64:
                    case DbType.VarNumeric:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// 方便获得MetaType的某些变量，如长度，精度等等。
        /// </summary>
        public static MetaType CreateDefault(SqlDbType sqlDbType)
        {
            // Variable-length types get a default length of 50. Decimal gets 13 bytes with
            // precision 28 and scale 6. Variant is rejected explicitly, and any SqlDbType not
            // listed, such as Xml or Udt, reaches the default branch and throws.
            switch (sqlDbType)
            {
                case SqlDbType.BigInt:// bigint,
                    return new MetaType(DbType.Int64, sqlDbType, OleDbType.BigInt, typeof(long), 8, 19, 0);
                case SqlDbType.Binary:// binary,
                    return new MetaType(DbType.Binary, sqlDbType, OleDbType.Binary, typeof(byte[]), 50, 0, 0);
                case SqlDbType.Bit:// bit,
                    return new MetaType(DbType.Boolean, sqlDbType, OleDbType.Boolean, typeof(bool), 1, 0, 0);
                case SqlDbType.Char:// char,
                    return new MetaType(DbType.AnsiStringFixedLength, sqlDbType, OleDbType.Char, typeof(string), 50, 0, 0);
                case SqlDbType.DateTime:// datetime,
                    return new MetaType(DbType.DateTime, sqlDbType, OleDbType.Date, typeof(DateTime), 8, 0, 0);
                case SqlDbType.Decimal:// decimal,
                    return new MetaType(DbType.Decimal, sqlDbType, OleDbType.Decimal, typeof(decimal), 13, 28, 6);
                case SqlDbType.Float:// float
                    return new MetaType(DbType.Double, sqlDbType, OleDbType.Double, typeof(double), 8, 53, 0);
                case SqlDbType.Image:// image,
                    // The stored Int32.MaxValue is never reported, because IsLong makes Length
                    // return 16 for Image.
                    return new MetaType(DbType.Binary, sqlDbType, OleDbType.LongVarBinary, typeof(byte[]), Int32.MaxValue, 0, 0);
                case SqlDbType.Int:// int,
                    return new MetaType(DbType.Int32, sqlDbType, OleDbType.Integer, typeof(int), 4, 10, 0);
                case SqlDbType.Money:// money,
                    return new MetaType(DbType.Currency, sqlDbType, OleDbType.Currency, typeof(decimal), 8, 19, 4);
                case SqlDbType.NChar:// nchar,
                    return new MetaType(DbType.StringFixedLength, sqlDbType, OleDbType.WChar, typeof(string), 50, 0, 0);
                case SqlDbType.NText:// ntext,
                    // NText and Text store 16 directly, which matches what Length reports for them
                    // anyway.
                    return new MetaType(DbType.String, sqlDbType, OleDbType.LongVarWChar, typeof(string), 16, 0, 0);
                case SqlDbType.NVarChar:// nvarchar,
                    return new MetaType(DbType.String, sqlDbType, OleDbType.VarWChar, typeof(string),  50, 0, 0);
                case SqlDbType.Real:// real,
                    return new MetaType(DbType.Single, sqlDbType, OleDbType.Single, typeof(float), 4, 24, 0);
                case SqlDbType.SmallDateTime:// smalldatetime,
                    return new MetaType(DbType.DateTime, sqlDbType, OleDbType.Date, typeof(DateTime), 4, 0, 0);
                case SqlDbType.SmallInt:// smallint,
                    return new MetaType(DbType.Int16, sqlDbType, OleDbType.SmallInt, typeof(short), 2, 5, 0);
                case SqlDbType.SmallMoney:// smallmoney,
                    return new MetaType(DbType.Currency, sqlDbType, OleDbType.Currency, typeof(decimal), 4, 10, 4);
                case SqlDbType.Text:// text,
                    return new MetaType(DbType.AnsiString, sqlDbType, OleDbType.LongVarChar, typeof(string),16, 0, 0);
                case SqlDbType.Timestamp:// timestamp,
                    return new MetaType(DbType.Binary, sqlDbType, OleDbType.Binary, typeof(byte[]), 8, 0, 0);
                case SqlDbType.TinyInt:// tinyint,
                    return new MetaType(DbType.Byte, sqlDbType, OleDbType.UnsignedTinyInt, typeof(byte), 1, 3, 0);
                case SqlDbType.UniqueIdentifier:// uniqueidentifier,
                    return new MetaType(DbType.Guid, sqlDbType, OleDbType.Guid, typeof(Guid), 16, 0, 0);
                case SqlDbType.VarBinary:// varbinary,
                    return new MetaType(DbType.Binary, sqlDbType, OleDbType.VarBinary, typeof(byte[]), 50, 0, 0);
                case SqlDbType.VarChar:// varchar,
                    return new MetaType(DbType.AnsiString, sqlDbType, OleDbType.VarChar, typeof(string), 50, 0, 0);
                case SqlDbType.Variant:// sql_variant
                    throw new RallevexLibException("不允许使用Variant类型");
                default:
                    throw new RallevexLibException("不认识的SqlDbType类型，SqlDbType升级了吗？" + sqlDbType);
            }
        }

        /// <summary>
        /// 方便获得MetaType的某些变量，如长度，精度等等。
        /// </summary>
        public static MetaType CreateDefault(OleDbType oleDbType)
        {
            // There is no default label; unmatched values leave the switch and reach the throw
            // after it.
            switch (oleDbType)
            {
                case OleDbType.BigInt:
                    return new MetaType(DbType.Int64, SqlDbType.BigInt, oleDbType, typeof(long), 8, 19, 0);
                case OleDbType.Binary:
                    return new MetaType(DbType.Binary, SqlDbType.Binary, oleDbType, typeof(byte[]), 50, 0, 0);
                case OleDbType.Boolean:
                    return new MetaType(DbType.Boolean, SqlDbType.Bit, oleDbType, typeof(bool), 1, 0, 0);
                case OleDbType.BSTR:
                    return new MetaType(DbType.String, SqlDbType.NVarChar, oleDbType, typeof(string), 50, 0, 0);
                case OleDbType.Char:
                    return new MetaType(DbType.AnsiStringFixedLength, SqlDbType.Char, oleDbType, typeof(string), 50, 0, 0);
                case OleDbType.Currency:
                    return new MetaType(DbType.Currency, SqlDbType.Money, oleDbType, typeof(decimal), 8, 19, 4);
                case OleDbType.Date:
                    return new MetaType(DbType.DateTime, SqlDbType.DateTime, oleDbType, typeof(DateTime), 8, 0, 0);
                case OleDbType.DBDate:
                    return new MetaType(DbType.Date, SqlDbType.DateTime, oleDbType, typeof(DateTime), 8, 0, 0);
                case OleDbType.DBTime:
                    return new MetaType(DbType.Time, SqlDbType.DateTime, oleDbType, typeof(TimeSpan), 8, 0, 0);
                case OleDbType.DBTimeStamp:
                    return new MetaType(DbType.DateTime, SqlDbType.DateTime, oleDbType, typeof(DateTime), 8, 0, 0);
                case OleDbType.Decimal:
                    return new MetaType(DbType.Decimal, SqlDbType.Decimal, oleDbType, typeof(decimal),13,28,6);
                case OleDbType.Double:
                    return new MetaType(DbType.Double, SqlDbType.Float, oleDbType, typeof(double), 8, 53, 0);
                case OleDbType.Empty:
                case OleDbType.Error:
                    // Empty and Error share one entry with typeof(void) and length 0, mapped to
                    // NVarChar/String.
                    return new MetaType(DbType.String, SqlDbType.NVarChar, oleDbType, typeof(void), 0, 0, 0);
                case OleDbType.Filetime:
                    return new MetaType(DbType.DateTime, SqlDbType.DateTime, oleDbType, typeof(DateTime), 8, 0, 0);
                case OleDbType.Guid:
                    return new MetaType(DbType.Guid, SqlDbType.UniqueIdentifier, oleDbType, typeof(Guid), 16, 0, 0);
                case OleDbType.IDispatch:
                    // COM object types (IDispatch, IUnknown, PropVariant) all become DbType.Object
                    // stored as SQL Server Image with length 16.
                    return new MetaType(DbType.Object, SqlDbType.Image, oleDbType, typeof(object), 16, 0, 0);
                case OleDbType.Integer:
                    return new MetaType(DbType.Int32, SqlDbType.Int, oleDbType, typeof(int), 4, 10, 0);
                case OleDbType.IUnknown:
                    return new MetaType(DbType.Object, SqlDbType.Image, oleDbType, typeof(object), 16, 0, 0);
                case OleDbType.LongVarBinary:
                    return new MetaType(DbType.Binary, SqlDbType.Image, oleDbType, typeof(byte[]), 16, 0, 0);
                case OleDbType.LongVarChar:
                    return new MetaType(DbType.AnsiString, SqlDbType.Text, oleDbType, typeof(string), 16, 0, 0);
                case OleDbType.LongVarWChar:
                    return new MetaType(DbType.String, SqlDbType.NText, oleDbType, typeof(string), 16, 0, 0);
                case OleDbType.Numeric:
                    return new MetaType(DbType.Decimal, SqlDbType.Decimal, oleDbType, typeof(decimal), 13, 28, 0);
                case OleDbType.PropVariant:
                    return new MetaType(DbType.Object, SqlDbType.Image, oleDbType, typeof(object), 16, 0, 0);
                case OleDbType.Single:
                    return new MetaType(DbType.Single, SqlDbType.Real, oleDbType, typeof(float), 4, 24, 0);
                case OleDbType.SmallInt:
                    return new MetaType(DbType.Int16, SqlDbType.SmallInt, oleDbType, typeof(short), 2, 5, 0);
                case OleDbType.TinyInt:
                    // OleDb TinyInt is signed, and SQL Server tinyint only holds 0 to 255, so it
                    // is widened to SmallInt.
                    return new MetaType(DbType.SByte, SqlDbType.SmallInt, oleDbType, typeof(sbyte), 1, 3, 0);
                case OleDbType.UnsignedBigInt:
                    // Unsigned types are widened one step on the SQL Server side: ulong becomes
                    // Decimal with precision 20, uint becomes BigInt, and ushort becomes Int.
                    return new MetaType(DbType.UInt64, SqlDbType.Decimal, oleDbType, typeof(ulong), 13, 20, 0);
                case OleDbType.UnsignedInt:
                    // Precision 24 is used here, while CreateDefault(DbType.UInt32) and
                    // CreateDefault(ITypeDesc) give 10 for the same .NET type. Equals would
                    // therefore treat those instances as different.
                    return new MetaType(DbType.UInt32, SqlDbType.BigInt, oleDbType, typeof(uint), 4, 24, 0);
                case OleDbType.UnsignedSmallInt:
                    return new MetaType(DbType.UInt16, SqlDbType.Int, oleDbType, typeof(ushort), 2, 5, 0);
                case OleDbType.UnsignedTinyInt:
                    return new MetaType(DbType.Byte, SqlDbType.TinyInt, oleDbType, typeof(byte), 1, 3, 0);
                case OleDbType.VarBinary:
                    return new MetaType(DbType.Binary, SqlDbType.VarBinary, oleDbType, typeof(byte[]), 50, 0, 0);
                case OleDbType.VarChar:
                    return new MetaType(DbType.AnsiString, SqlDbType.VarChar, oleDbType, typeof(string), 50, 0, 0);
                case OleDbType.Variant:
                    return new MetaType(DbType.Object, SqlDbType.Variant, oleDbType, typeof(object), 16, 0, 0);
                case OleDbType.VarNumeric:
                    return new MetaType(DbType.VarNumeric, SqlDbType.Decimal, oleDbType, typeof(decimal), 13, 28, 6);
                case OleDbType.VarWChar:
                    return new MetaType(DbType.String, SqlDbType.NVarChar, oleDbType, typeof(string), 50, 0, 0);
                case OleDbType.WChar:
                    return new MetaType(DbType.StringFixedLength, SqlDbType.NChar, oleDbType, typeof(string), 50, 0, 0);
            }
            throw new RallevexLibException("不认识的OleDb类型，OleDb升级了吗？" + oleDbType);
        }

        /// <summary>
        /// 方便获得MetaType的某些变量，如长度，精度等等。
        /// </summary>
        public static MetaType CreateDefault(DbType dbType)
        {
            // This mapping is not the inverse of the other overloads.
            switch (dbType)
            {
                case DbType.AnsiString:
                    return new MetaType(dbType, SqlDbType.VarChar, OleDbType.VarChar, typeof(string), 50, 0, 0);
                case DbType.AnsiStringFixedLength:
                    return new MetaType(dbType, SqlDbType.Char, OleDbType.Char, typeof(string), 50, 0, 0);
                case DbType.Binary:
                    return new MetaType(dbType, SqlDbType.Binary, OleDbType.Binary, typeof(byte[]), 50, 0, 0);
                case DbType.Boolean:
                    return new MetaType(dbType, SqlDbType.Bit, OleDbType.Boolean, typeof(bool), 1, 0, 0);
                case DbType.Byte:
                    // Precision is 0 here, while the SqlDbType, OleDbType and descriptor overloads
                    // give Byte a precision of 3.
                    return new MetaType(dbType, SqlDbType.TinyInt, OleDbType.UnsignedTinyInt, typeof(byte), 1, 0, 0);
                case DbType.Currency:
                    return new MetaType(dbType, SqlDbType.Money, OleDbType.Currency, typeof(decimal), 8, 19, 4);
                case DbType.Date:
                    return new MetaType(dbType, SqlDbType.DateTime, OleDbType.Date, typeof(DateTime), 8, 0, 0);
                case DbType.DateTime:
                    return new MetaType(dbType, SqlDbType.DateTime, OleDbType.Date, typeof(DateTime), 8, 0, 0);
                case DbType.Decimal:
                    return new MetaType(dbType, SqlDbType.Decimal, OleDbType.Decimal, typeof(decimal), 13, 28, 6);
                case DbType.Double:
                    return new MetaType(dbType, SqlDbType.Float, OleDbType.Double, typeof(double), 8, 53, 0);
                case DbType.Guid:
                    return new MetaType(dbType, SqlDbType.UniqueIdentifier, OleDbType.Guid, typeof(Guid), 16, 0, 0);
                case DbType.Int16:
                    return new MetaType(dbType, SqlDbType.SmallInt, OleDbType.SmallInt, typeof(short), 2, 5, 0);
                case DbType.Int32:
                    return new MetaType(dbType, SqlDbType.Int, OleDbType.Integer, typeof(int), 4, 10, 0);
                case DbType.Int64:
                    return new MetaType(dbType, SqlDbType.BigInt, OleDbType.BigInt, typeof(long), 8, 19, 0);
                case DbType.Object:
                    // Object stores Int32.MaxValue, but because SqlDbType is Image, Length reports
                    // 16.
                    return new MetaType(dbType, SqlDbType.Image, OleDbType.IDispatch, typeof(object), Int32.MaxValue, 0, 0);
                case DbType.SByte:
                    return new MetaType(dbType, SqlDbType.SmallInt, OleDbType.TinyInt, typeof(sbyte), 1, 3, 0);
                case DbType.Single:
                    return new MetaType(dbType, SqlDbType.Real, OleDbType.Single, typeof(float), 4, 24, 0);
                case DbType.String:
                    return new MetaType(dbType, SqlDbType.NVarChar, OleDbType.VarWChar, typeof(string), 50, 0, 0);
                case DbType.StringFixedLength:
                    return new MetaType(dbType, SqlDbType.NChar, OleDbType.WChar, typeof(string), 50, 0, 0);
                case DbType.Time:
                    // For example, this gives OleDbType.DBTime with a DateTime descriptor, whereas
                    // CreateDefault(OleDbType.DBTime) gives DbType.Time with TimeSpan.
                    return new MetaType(dbType, SqlDbType.DateTime, OleDbType.DBTime, typeof(DateTime), 8, 0, 0);
                case DbType.UInt16:
                    return new MetaType(dbType, SqlDbType.Int, OleDbType.UnsignedSmallInt, typeof(ushort), 2, 5, 0);
                case DbType.UInt32:
                    return new MetaType(dbType, SqlDbType.BigInt, OleDbType.UnsignedInt, typeof(uint), 4, 10, 0);
                case DbType.UInt64:
                    return new MetaType(dbType, SqlDbType.Decimal, OleDbType.UnsignedBigInt, typeof(ulong), 13, 20, 0);
                case DbType.VarNumeric:
                    return new MetaType(dbType, SqlDbType.Decimal, OleDbType.VarNumeric, typeof(decimal), 13, 28, 6);
                default:
                    // DbType members not listed, such as DateTime2, DateTimeOffset or Xml, end
                    // here.
                    throw new RallevexLibException("不认识的DbType类型，dbType升级了吗？" + dbType);
            }
        }

        public static MetaType CreateDefault(Type type)
        {
            // Converts to a descriptor first, so both entry points share one table.
            return CreateDefault(TypeDesc.Get(type));
        }
        public static MetaType CreateDefault(ITypeDesc type)
        {
            // Most branches keep the caller's descriptor itself as DotNetType, so its AllowNull
            // (for example, for a nullable int) carries into the result. Char maps to NChar with
            // length 2.
            switch (type.Kind)
            {
                case TypeKind.Boolean:
                    return new MetaType(DbType.Boolean, SqlDbType.Bit, OleDbType.Boolean, type, 1, 0, 0);
                case TypeKind.Byte:
                    return new MetaType(DbType.Byte, SqlDbType.TinyInt, OleDbType.UnsignedTinyInt, type, 1, 3, 0);
                case TypeKind.Char:
                    return new MetaType(DbType.StringFixedLength, SqlDbType.NChar, OleDbType.WChar, type, 2, 0, 0);
                case TypeKind.DateTime:
                    return new MetaType(DbType.DateTime, SqlDbType.DateTime, OleDbType.Date, type, 8, 0, 0);
                case TypeKind.Decimal:
                    return new MetaType(DbType.Decimal, SqlDbType.Decimal, OleDbType.Decimal, type, 13, 28, 6);
                case TypeKind.Money:
                    {
                        // The stored type is plain decimal or Nullable<decimal>, depending on the
                        // money descriptor's AllowNull. DotNetType therefore describes a decimal,
                        // not the money type.
                        Type valType = typeof(decimal);
                        if (type.AllowNull)
                        {
                            valType = typeof(Nullable<decimal>);
                        }

                        Type moneyType;
                        // The out parameter supplies the concrete money type used to look up its
                        // configured precision.
                        Money.IsMoneyType(type, out moneyType);
                        int moneyPrecision = Money.Settings.GetSetting(moneyType).Precision;
                        // The configured precision becomes the scale, cast to byte, while
                        // precision stays 28. A setting of 2, for example, yields Decimal(28,2).
                        return new MetaType(DbType.Decimal, SqlDbType.Decimal, OleDbType.Decimal, valType, 13, 28, (byte)moneyPrecision);
                    }
                case TypeKind.Double:
                    return new MetaType(DbType.Double, SqlDbType.Float, OleDbType.Double, type, 8, 53, 0);
                case TypeKind.Int16:
                    return new MetaType(DbType.Int16, SqlDbType.SmallInt, OleDbType.SmallInt, type, 2, 5, 0);
                case TypeKind.Int32:
                    return new MetaType(DbType.Int32, SqlDbType.Int, OleDbType.Integer, type, 4, 10, 0);
                case TypeKind.Int64:
                    return new MetaType(DbType.Int64, SqlDbType.BigInt, OleDbType.BigInt, type, 8, 19, 0);
                case TypeKind.SByte:
                    return new MetaType(DbType.SByte, SqlDbType.SmallInt, OleDbType.TinyInt, type, 1, 3, 0);
                case TypeKind.Single:
                    return new MetaType(DbType.Single, SqlDbType.Real, OleDbType.Single, type, 4, 24, 0);
                case TypeKind.String:
                    return new MetaType(DbType.String, SqlDbType.NVarChar, OleDbType.VarWChar, type, 50, 0, 0);
                case TypeKind.UInt16:
                    return new MetaType(DbType.UInt16, SqlDbType.Int, OleDbType.UnsignedSmallInt, type, 2, 5, 0);
                case TypeKind.UInt32:
                    return new MetaType(DbType.UInt32, SqlDbType.BigInt, OleDbType.UnsignedInt, type, 4, 10, 0);
                case TypeKind.UInt64:
                    return new MetaType(DbType.UInt64, SqlDbType.Decimal, OleDbType.UnsignedBigInt, type, 13, 20, 0);
                case TypeKind.ByteArray:
                    return new MetaType(DbType.Binary, SqlDbType.Binary, OleDbType.Binary, type, 50, 0, 0);
                case TypeKind.Guid:
                    return new MetaType(DbType.Guid, SqlDbType.UniqueIdentifier, OleDbType.Guid, type, 16, 0, 0);
                // Object, Empty and DBNull are rejected. Any kind not listed leaves the switch and
                // reaches the throw below.
                case TypeKind.Object:
                    throw new ApplicationException("不支持的数据类型：" + type.FullName);
                case TypeKind.Empty:
                    throw new ApplicationException("不支持的数据类型：" + type.FullName);
                case TypeKind.DBNull:
                    throw new ApplicationException("不支持的数据类型：" + type.FullName);
                    

            }
            throw new ApplicationException("不认识的TypeKind类型，TypeKind升级了吗？" + type.Kind);
        }

        #region IEquatable<MetaType> Members

        public bool Equals(MetaType from)
        {
            // A null argument gives false rather than throwing.
            if (from == null)
                return false;
            // All eight properties must match. DotNetType is compared with == on an interface,
            // which is reference equality, so two distinct descriptor objects for the same type
            // compare unequal. Length uses the reported value, so two Text metas with different
            // stored lengths still match.
            return
                from.AllowNull == AllowNull
                && DbType == from.DbType
                && DotNetType == from.DotNetType
                && Length == from.Length
                && OleDbType == from.OleDbType
                && Precision == from.Precision
                && Scale == from.Scale
                && SqlDbType == from.SqlDbType
            ; 
        }

        #endregion
        public override bool Equals(object from)
        {
            // The as cast yields null for both null and objects of other types, and both give
            // false.
            MetaType t = from as MetaType;
            if (t == null)
                return false;
            return Equals(t);
        }


        public override int GetHashCode()
        {
            // Uses only DbType and the reported Length. Both are part of Equals, so equal
            // instances always hash alike, while instances differing only in other fields collide.
            return this.DbType.GetHashCode() + this.Length.GetHashCode();
        }
    }
}
