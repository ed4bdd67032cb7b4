/*
 * Declares the attributes that map domain object classes and properties onto database tables,
 * columns and joins, and the helpers that read them. Column attributes carry optional SQL type,
 * nullability, length, precision, scale, uniqueness, default and index settings, which Merge
 * copies onto an existing ColumnDef and TableDef only where each setting was given. Field-map
 * attributes turn a property into an IDmoFieldInfo that pairs a type converter, a SQL field
 * creator and action flags; ReferenceToAttribute first builds the field of the referenced property
 * and then wraps it. DmoTypeIDAttribute keeps a static id-to-type table that fills as ids are
 * read, so an id must be read through TryGetID, GetID, Register or Scan before ResolveID can find
 * its type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters;
using Rallevex.EnterpriseServices.DomainObjects2.SqlCreators;
using Rallevex.EnterpriseServices.ExtPropertyStore;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    #region DBColumnAttributeBase / DBCColumnAttribute / DbColumnAttribute

    /// <summary>
    /// Shared base for the class-level and property-level column attributes; GetAttribute finds
    /// either kind for a property, and Merge applies the settings to a column.
    /// </summary>
    public abstract class DBColumnAttributeBase : Attribute
    {
        /// <summary>
        /// Sentinel values mark each setting as unset: Variant for the type, null for the two
        /// nullable bools, -1 for length and 255 for precision and scale. The merge steps test
        /// these backing fields and skip unset settings, so the column keeps the metadata it
        /// already has.
        /// </summary>
        private SqlDbType mDbType = SqlDbType.Variant;
        private bool? mAllowNull;
        private int mLength = -1;
        private bool? mUnique;
        private object mDefaultValue;
        private IndexType mIndex;
        private byte mPrecision = 0xff;
        private byte mScale = 0xff;

        public SqlDbType DbType
        {
            get { return mDbType; }
            set { mDbType = value; }
        }

        public bool AllowNull
        {
            // Reads true when never set; MergeType tests the backing field instead, so this
            // default is not written onto the column.
            get { return this.mAllowNull ?? true; }
            set { this.mAllowNull = value; }
        }

        public bool Unique
        {
            // Reads false when never set; MergeUnique tests the backing field, so an explicit
            // false clears a unique constraint while an unset value leaves it alone.
            get { return this.mUnique ?? false; }
            set { this.mUnique = value; }
        }

        /// <summary>
        /// -1 means unset, and MergeType then keeps the column's current length.
        /// </summary>
        public int Length
        {
            get { return mLength; }
            set { mLength = value; }
        }

        public object DefaultValue
        {
            get { return mDefaultValue; }
            set { mDefaultValue = value; }
        }

        public IndexType Index
        {
            get { return mIndex; }
            set { mIndex = value; }
        }
        /// <summary>
        /// 255 (0xff) means unset for both Precision and Scale.
        /// </summary>
        public byte Precision
        {
            get { return mPrecision; }
            set { mPrecision = value; }
        }
        public byte Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }

        /// <summary>
        /// A class-level DBCColumn whose Property equals the property name, compared with
        /// case-sensitive string equality, wins over a DbColumn placed on the property itself.
        /// Returns null when neither is present.
        /// </summary>
        internal static DBColumnAttributeBase GetAttribute(ITypeDesc dmoClass, IPropertyDesc prop)
        {
            return dmoClass.GetAttributes<DBCColumnAttribute>().FirstOrDefault(x => x.Property == prop.Name)
                   ?? prop.GetAttribute<DBColumnAttributeBase>();
        }

        /// <summary>
        /// Runs in a fixed order: type metadata, then unique, then default, then index. Each step
        /// changes the column or table only when its own setting was given.
        /// </summary>
        internal void Merge(TableDef tbl, ColumnDef col)
        {
            MergeType(col.Meta);
            MergeUnique(col, tbl);
            MergeDefaultValue(col, tbl);
            MergeIndex(col, tbl);
        }

        private void MergeIndex(ColumnDef col, TableDef tbl)
        {
            // IndexType.None adds nothing; any other value appends a new IndexDef on this one
            // column, named through GetDbObjectName with the IDX_ prefix.
            if (this.Index != IndexType.None)
            {
                IndexDef idx = new IndexDef(this.Index, DomainObjectParser.GetDbObjectName("IDX_", tbl, col), tbl.PhyName, col.PhyName, false);
                tbl.Indexes.Add(idx);
            }
        }

        private void MergeDefaultValue(ColumnDef col, TableDef tbl)
        {
            // A null default counts as unset and leaves any existing col.Default in place;
            // otherwise the converted value replaces it.
            var value = AdjustDefaultValue(tbl, col, DefaultValue);
            if (value != null)
            {
                col.Default = DomainObjectParser.CreateDefaultDef(tbl, col, value);
            }
        }

        private void MergeUnique(ColumnDef col, TableDef tbl)
        {
            // Three states: unset leaves col.Unique untouched, true sets a new UniqueDef named
            // with the UQ_ prefix, and false clears it to null.
            if (mUnique != null)
            {
                col.Unique = this.mUnique==true ? new UniqueDef(DomainObjectParser.GetDbObjectName("UQ_", tbl, col)) : null;
            }
        }

        /// <summary>
        /// Converts the attribute's default to the column's .NET type. Strings are parsed as
        /// culture-invariant text by the type's converter, e.g. "1.5" on a decimal column gives
        /// 1.5m whatever the current culture is; enum columns keep the string as given. Other
        /// values go through Convert.ChangeType, e.g. an int 1 on a long? column becomes the long
        /// 1.
        /// </summary>
        private static object AdjustDefaultValue(TableDef tbl, ColumnDef col, object value)
        {
            object result;
            if (value == null)
            {
                result = null;
            }
            else
            {
                string valueStr = value as string;
                if (valueStr != null)
                {
                    if (col.Meta.DotNetType.Kind != TypeKind.Enum)
                    {
                        var converter = Converter.GetConverter(col.Meta.DotNetType.NeedDotNetType());
                        result = converter.ConvertFromInvariantString(valueStr);
                    }
                    else
                    {
                        result = value;
                    }
                }
                else
                {
                    // Nullable is unwrapped first because Convert.ChangeType cannot target
                    // Nullable<T> and would throw InvalidCastException.
                    Type expectType = col.Meta.DotNetType.UnWrapNullable().NeedDotNetType();
                    try
                    {
                        result = Convert.ChangeType(value, expectType);
                    }
                    catch (InvalidCastException)
                    {
                        // Only InvalidCastException is rethrown with the table and column names;
                        // other ChangeType failures such as FormatException or OverflowException
                        // propagate unchanged.
                        throw new RallevexLibException(
                            PPrint.Format("Default value {0} on {1}/{2} type mismatch, expect {3}", value,
                                          tbl.PhyName, col.PhyName, expectType));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies only the settings given in the attribute. A given SqlDbType is expanded through
        /// MetaType.CreateDefault, so DbType, SqlDbType and OleDbType all come from one default
        /// MetaType, while length, precision and scale stay as they are unless set here as well.
        /// </summary>
        private void MergeType(MetaType t)
        {
            if (this.mAllowNull!=null)
            {
                t.AllowNull = this.AllowNull;
            }
            if (mDbType != SqlDbType.Variant)
            {
                MetaType t2 = MetaType.CreateDefault(this.DbType);
                t.DbType = t2.DbType;
                t.SqlDbType = t2.SqlDbType;
                t.OleDbType = t2.OleDbType;
            }
            if (mLength != -1) t.Length = mLength;
            if (mPrecision != 255) t.Precision = mPrecision;
            if (mScale != 255) t.Scale = mScale;
        }
    }

    /// <summary>
    /// 一般情况下,如果类属性和数据表列的对应如甚至名称完全一致,则可以用这个属性
    /// 将列属性应用于类上而不是类属性(property)上.
    /// 
    /// 例如:
    /// [DBCColumn(Property="UserName", Length=32)]    // 对应于类属性"UserName",数据列"UserName"的长度为32,有用于数据库表创建工具
    /// class User
    /// {
    ///     public string UserName{get;set;}
    /// }
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DBCColumnAttribute : DBColumnAttributeBase
    {
        /// <summary>
        /// Names the class property this setting targets; GetAttribute matches it against the
        /// property name.
        /// </summary>
        private string mProperty;

        public DBCColumnAttribute()
        {
        }
        public DBCColumnAttribute(string property)
        {
            this.Property = property;
        }

        public string Property
        {
            get { return mProperty; }
            set { mProperty = value; }
        }
    }

    /// <summary>
    /// 指示一个数据库中的列
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DbColumnAttribute : DBColumnAttributeBase
    {
    }

    #endregion

    #region FieldMapBaseAttribute / DirectFieldMapAttribute

    /// <summary>
    /// Base for attributes that decide how a property becomes a DMO field; subclasses supply
    /// CreateDmoField.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class FieldMapBaseAttribute : Attribute
    {
        public abstract IDmoFieldInfo CreateDmoField(ITypeDesc dmoClass, IPropertyDesc prop);

        protected FieldMapBaseAttribute()
        {
        }

        /// <summary>
        /// Builds one JoinCondition per Join attribute on the property, in the order GetAttributes
        /// returns them, with the property's class on the left and the joined class on the right.
        /// With no Join attributes the result is an empty array.
        /// </summary>
        internal static JoinCondition[] GetJoinConditions(ITypeDesc dmoClass, IPropertyDesc dmoProp, ITypeDesc joinDmoClass)
        {
            var attrs = dmoProp.GetAttributes<JoinAttribute>().ToArray();
            var joinConds = new JoinCondition[attrs.Length];
            for (int i = 0; i < joinConds.Length; i++)
            {
                joinConds[i] = new JoinCondition(dmoClass, attrs[i].SelfProperty, joinDmoClass, attrs[i].OtherProperty);
            }
            return joinConds;
        }
    }

    /// <summary>
    /// Maps a property to a column that has the same name as the property, readable, insertable and
    /// updatable.
    /// </summary>
    internal sealed class DirectFieldMapAttribute : FieldMapBaseAttribute
    {
        public override IDmoFieldInfo CreateDmoField(ITypeDesc dmoClass, IPropertyDesc dmoProp)
        {
            PCheck.IsNotNullA(dmoProp, "dmoProp");
            // An IsExtProperty marker only changes the field kind; the column name, converter and
            // flags are the same as for a normal field.
            var fieldKind = dmoProp.IsDefined<IsExtPropertyAttribute>() ? DmoFieldKind.extProperty : DmoFieldKind.normal;
            return new DmoFieldInfo(dmoClass, dmoProp,
                    BaseDmoTypeConverters.Get(dmoProp),
                    new MappedSqlFieldCreator(dmoProp.Name),
                    DmoFieldActionFlags.AsSelect | DmoFieldActionFlags.AsInsert | DmoFieldActionFlags.AsUpdate,
                    fieldKind, this);
        }

        /// <summary>
        /// The attribute holds no state, so one shared instance can serve every property.
        /// </summary>
        public static DirectFieldMapAttribute Default = new DirectFieldMapAttribute();
    }

    #endregion

    #region DmoClassMapAttribute / DmoTypeIDAttribute / JoinAttribute / JoinCondition

    /// <summary>
    /// Inherited is false, so a derived DMO class does not pick up its base class's mapping through
    /// attribute inheritance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public abstract class DmoClassMapAttribute : Attribute
    {
        /// <summary>
        /// A MapToTable with no table name, so GetMappedDBObject falls back to the name derived by
        /// this base class.
        /// </summary>
        internal static readonly DmoClassMapAttribute Default = new MapToTableAttribute(null);

        internal abstract IDmoSqlCreator Create(ITypeDesc dmoClass);

        protected DmoClassMapAttribute()
        {
        }

        /// <summary>
        /// Derives the database object name from the class name. When the descriptor wraps a real
        /// .NET type whose assembly carries AssemblyMapToTablePrefix, the prefix is prepended, e.g.
        /// class Order in an assembly with prefix "T_" maps to "T_Order". Other descriptors get the
        /// bare name.
        /// </summary>
        internal virtual string GetMappedDBObject(ITypeDesc dmoClass)
        {
            var desc = dmoClass as DotNetTypeDesc;
            string dbName = dmoClass.Name;
            if (desc != null)
            {
                var mape = (AssemblyMapToTablePrefixAttribute)Attribute.GetCustomAttribute(desc.Type.Assembly, typeof(AssemblyMapToTablePrefixAttribute));
                if (mape != null)
                {
                    dbName = mape.Prefix + dbName;
                }
            }
            return dbName;
        }
    }

    /// <summary>
    /// 一个逻辑对象在.net层面对应的一个独一无二的ID
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DmoTypeIDAttribute : Attribute
    {
        /// <summary>
        /// Process-wide map from id to DMO type. CheckID fills it as ids are read, and Reset,
        /// registered through ResetUtil, replaces it with an empty map. It is a plain Dictionary
        /// with no locking.
        /// </summary>
        private static IDictionary<short, ITypeDesc> mIDHash = new Dictionary<short, ITypeDesc>();
        private readonly Int16 mID;
        private readonly UInt16 BasePos;
        private readonly byte Offset;
        /// <summary>
        /// The id is basePos + offset, e.g. basePos 128 and offset 3 give 131. Get later asserts
        /// that basePos is a multiple of 64 and that offset lies in [1..64], so each base position
        /// owns the ids basePos+1 through basePos+64.
        /// </summary>
        public DmoTypeIDAttribute(UInt16 basePos, byte offset)
        {
            this.mID = (short)(basePos + offset);
            this.BasePos = basePos;
            this.Offset = offset;
        }

        public Int16 ID
        {
            // The range is asserted on every read, so an id of 0 or 32767 fails here rather than
            // in the constructor.
            get
            {
                PCheck.Assert(mID > 0 && mID < 32767, "EntityID必须在0和32767之间");
                return mID;
            }
        }

        /// <summary>
        /// Checks the basePos and offset layout each time the attribute is fetched; returns null
        /// for classes that lack the attribute.
        /// </summary>
        private static DmoTypeIDAttribute Get(ITypeDesc entity)
        {
            var attr = entity.GetAttribute<DmoTypeIDAttribute>();
            if (attr != null)
            {
                PCheck.Assert(attr.BasePos%64 == 0, "'{0}'上定义的DmoIDAttribute的basePos错误。{1}不能被64整除。", entity.FullName, attr.BasePos);
                PCheck.Assert(attr.Offset >= 1 && attr.Offset <= 64, "'{0}'上定义的DmoIDAttribute的offset错误。(1)必须在[1..64]之间", entity.FullName, attr.Offset);
            }

            return attr;
        }

        /// <summary>
        /// Unknown ids go through the error path of ResolveIDForTypeDesc.
        /// </summary>
        public static Type ResolveID(Int16 id)
        {
            return ResolveIDForTypeDesc(id).NeedDotNetType();
        }

        public static Type ResolveID(Int16 id, bool noerror)
        {
            var typeDesc = ResolveIDForTypeDesc(id, noerror);
            return typeDesc == null ? null : typeDesc.NeedDotNetType();
        }
        public static ITypeDesc ResolveIDForTypeDesc(Int16 id)
        {
            return ResolveIDForTypeDesc(id, false);
        }

        /// <summary>
        /// Lookup only. It adds nothing to the table, so a type whose id has not yet been read is
        /// not found here. The error path fails with a hint that ids may not have been registered.
        /// </summary>
        public static ITypeDesc ResolveIDForTypeDesc(Int16 id, bool noerror)
        {
            ITypeDesc type;
            if (!mIDHash.TryGetValue(id, out type))
            {
                if (!noerror)
                {
                    PCheck.Fail("找不到DmoID为{0}的Dmo对象，没有调用DmoIDAttribute.Scan()方法？", id);
                    // Makes the method end in an exception even if PCheck.Fail returns.
                    throw new RallevexLibException("Internal error: 888bdbb1-478f-4cfc-a3d9-1666eed08712");
                }
                // When noerror is true, an unknown ID yields null. The ResolveID(id, noerror)
                // overload then returns null as well.
                return null;
            }
            return type;
        }

        public static bool TryGetID(Type dmoClass, out Int16 result)
        {
            return TryGetID(TypeDesc.Get(dmoClass), out result);
        }

        /// <summary>
        /// Reading an id also registers it: CheckID records the class under its id the first time
        /// it is seen, so every successful call here doubles as registration.
        /// </summary>
        public static bool TryGetID(ITypeDesc dmoClass, out Int16 result)
        {
            var attr = Get(dmoClass);
            if (attr == null)
            {
                result = 0;
                return false;
            }
            CheckID(attr.ID, dmoClass);
            result = attr.ID;
            return true;
        }

        public static bool TryResolveID(Int16 id, out Type type)
        {
            ITypeDesc typeDesc;
            var result = TryResolveID(id, out typeDesc);
            type = result ? typeDesc.NeedDotNetType() : null;
            return result;
        }

        /// <summary>
        /// Plain lookup with no assertion; an unknown id is reported only by returning false.
        /// </summary>
        public static bool TryResolveID(Int16 id, out ITypeDesc result)
        {
            return mIDHash.TryGetValue(id, out result);
        }

        /// <summary>
        /// Registers the type's id by reading it; a type without the attribute is skipped without
        /// error.
        /// </summary>
        public static void Register(Type dmoType)
        {
            Int16 unused;
            TryGetID(dmoType, out unused);
        }

        [Obsolete("Use register()")]
        public static void Scan(IEnumerable<Type> dmoTypes)
        {
            short unused;
            foreach (var dmo in dmoTypes.Select(TypeDesc.Get))
            {
                TryGetID(dmo, out unused);
            }
        }

        public static Int16 GetID(Type dmoClass)
        {
            return GetID(TypeDesc.Get(dmoClass));
        }

        /// <summary>
        /// Like TryGetID, but a class without the attribute is treated as an error.
        /// </summary>
        public static Int16 GetID(ITypeDesc dmoClass)
        {
            Int16 result;
            if (TryGetID(dmoClass, out result))
            {
                return result;
            }
            PCheck.Fail("'{0}'上没有定义DmoIDAttribute", dmoClass.FullName);
            throw new RallevexLibException("Internal error: 5BF6A823-5D56-44cd-9A6E-3F00678E3239");
        }

        /// <summary>
        /// Swaps in a new empty map, so every registration is dropped and ids must be read again
        /// before they resolve.
        /// </summary>
        private static void Reset()
        {
            mIDHash = new Dictionary<short, ITypeDesc>();
        }

        /// <summary>
        /// A known id must map to the same descriptor instance, compared by reference, or the
        /// assertion names both classes. A new id is stored and Reset is added to ResetUtil.
        /// </summary>
        private static void CheckID(Int16 id, ITypeDesc entity)
        {
            ITypeDesc foundEntity;
            if (mIDHash.TryGetValue(id, out foundEntity))
            {
                PCheck.Assert(foundEntity == entity, "'{0}'上定义的DmoIDAttribute的ID已经被'{1}'使用", entity.FullName, foundEntity.FullName);
            }
            else
            {
                mIDHash[id] = entity;
                ResetUtil.Add(Reset);
            }
        }
    }

    [Serializable]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class JoinAttribute : Attribute
    {
        /// <summary>
        /// Stored under key-style names but exposed as SelfProperty, the property on the declaring
        /// class, and OtherProperty, the property on the joined class.
        /// </summary>
        private readonly string mForeignKey;
        private readonly string mPrimaryDmoKey;

        public JoinAttribute(string selfProperty, string otherProperty)
        {
            PCheck.IsNotNullA(selfProperty, "foreignKey");
            PCheck.IsNotNullA(otherProperty, "primaryDmoKey");
            this.mForeignKey = selfProperty;
            this.mPrimaryDmoKey = otherProperty;
        }

        public string SelfProperty
        {
            get { return mForeignKey; }
        }

        public string OtherProperty
        {
            get { return mPrimaryDmoKey; }
        }

        /// <summary>
        /// Both names are compared ordinally, so case matters.
        /// </summary>
        private bool Equals(JoinAttribute another)
        {
            return SelfProperty.Equals(another.SelfProperty, StringComparison.Ordinal) &&
                OtherProperty.Equals(another.OtherProperty, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            var ja = obj as JoinAttribute;
            // Objects that are not a JoinAttribute are handed to Attribute.Equals.
            if (ja == null) return base.Equals(obj);
            return Equals(ja);
        }

        public override int GetHashCode()
        {
            // The sum of the two name hashes gives equal attributes equal hashes; overflow wraps
            // in the default unchecked context.
            return SelfProperty.GetHashCode() + OtherProperty.GetHashCode();
        }
    }

    /// <summary>
    /// One equality between a property on the left class and one on the right. The fields are
    /// readonly, so the hash stays stable when an instance is used as a key.
    /// </summary>
    [Serializable]
    public sealed class JoinCondition : IEquatable<JoinCondition>
    {
        private readonly string mLeftProp;
        private readonly string mRightProp;
        private readonly ITypeDesc mLeftDmoClass;
        private readonly ITypeDesc mRightDmoClass;

        public JoinCondition(ITypeDesc leftDmo, string leftProp, ITypeDesc rightDmo, string rightProp)
        {
            this.mLeftDmoClass = leftDmo;
            this.mLeftProp = leftProp;
            this.mRightDmoClass = rightDmo;
            this.mRightProp = rightProp;
        }

        public string LeftProp
        {
            get { return mLeftProp; }
        }

        public string RightProp
        {
            get { return mRightProp; }
        }

        public ITypeDesc LeftDmoClass
        {
            get { return mLeftDmoClass; }
        }

        public ITypeDesc RightDmoClass
        {
            get { return mRightDmoClass; }
        }

        #region IEquatable<JoinCondition> Members

        /// <summary>
        /// Class descriptors are compared by reference and property names by ordinal string
        /// equality.
        /// </summary>
        public bool Equals(JoinCondition other)
        {
            return LeftDmoClass == other.LeftDmoClass &&
                RightDmoClass == other.RightDmoClass &&
                LeftProp == other.LeftProp &&
                RightProp == other.RightProp;
        }

        public override int GetHashCode()
        {
            // Sums the hashes of all four parts, so every part must be non-null before it is
            // hashed.
            return LeftDmoClass.GetHashCode() + LeftProp.GetHashCode() + RightDmoClass.GetHashCode() + RightProp.GetHashCode();
        }

        public override bool Equals(object other)
        {
            var jc = other as JoinCondition;
            if (jc != null) return Equals(jc);
            return base.Equals(other);
        }
        #endregion
    }

    #endregion

    #region KeyFieldAttribute

    /// <summary>
    /// AllowMultiple lets one class name several key fields. The one-argument constructor uses
    /// KeyGenType.assigned.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class KeyFieldAttribute : Attribute
    {
        private readonly string mKeyField;
        private readonly KeyGenType mKeyGenType;

        public KeyFieldAttribute(string keyField)
            : this(keyField, KeyGenType.assigned)
        {
        }

        public KeyFieldAttribute(string keyField, KeyGenType keyGenType)
        {
            PCheck.IsNotNullA(keyField, "keyField");
            mKeyField = keyField;
            mKeyGenType = keyGenType;
        }

        public string KeyField
        {
            get { return mKeyField; }
        }

        public KeyGenType KeyGenType
        {
            get { return mKeyGenType; }
        }
    }

    #endregion

    #region MapToAttribute

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MapToAttribute : FieldMapBaseAttribute
    {
        private readonly string mField;

        public MapToAttribute(string field)
        {
            PCheck.IsNotNullA(field, "field");
            this.mField = field;
        }

        public string Field
        {
            get { return mField; }
        }

        /// <summary>
        /// Same as the direct mapping except that the column name is the given Field. IsExtProperty
        /// is not consulted, so the field kind is normal.
        /// </summary>
        public override IDmoFieldInfo CreateDmoField(ITypeDesc dmoClass, IPropertyDesc dmoProp)
        {
            PCheck.IsNotNullA(dmoProp, "dmoProp");
            IDmoFieldInfo result = new DmoFieldInfo(dmoClass, dmoProp, BaseDmoTypeConverters.Get(dmoProp),
                new MappedSqlFieldCreator(this.Field), DmoFieldActionFlags.AsSelect | DmoFieldActionFlags.AsInsert | DmoFieldActionFlags.AsUpdate, DmoFieldKind.normal, this);
            return result;
        }
    }

    #endregion

    #region MapToTableAttribute

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class MapToTableAttribute : DmoClassMapAttribute
    {
        private readonly string mTable;
        public MapToTableAttribute(string table)
        {
            this.mTable = table;
        }

        internal override IDmoSqlCreator Create(ITypeDesc dmoClass)
        {
            return new TableSqlCreator(dmoClass);
        }

        /// <summary>
        /// A null table name falls back to the name derived from the class and any assembly prefix.
        /// </summary>
        internal override string GetMappedDBObject(ITypeDesc dmoClass)
        {
            return mTable ?? base.GetMappedDBObject(dmoClass);
        }
    }

    #endregion

    #region NonDmoPropertyAttribute / NonDmoTypeAttribute

    /// <summary>
    /// 定义一个在DMO对象中不用ORM映射的属性(尽管该属性在物理上还是被映射为保存在DMO上下文中)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NonDmoPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// 指示某对象不属于Dmo对象
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Parameter)]
    public sealed class NonDmoTypeAttribute : Attribute
    {
        /// <summary>
        /// Reads only reflection metadata; the parameter's value is not involved.
        /// </summary>
        public static bool IsDmo(System.Reflection.ParameterInfo param)
        {
            Type type = param.ParameterType;
            // A parameter counts as a DMO only when its type is a public, non-primitive class
            // outside the Rallevex. and System. namespaces, and neither the parameter nor the type
            // (including inherited attributes) is marked NonDmoType.
            return
                type.IsClass && type.IsPublic && Type.GetTypeCode(type) == TypeCode.Object &&
                    !type.FullName.StartsWith("Rallevex.") &&
                    !type.FullName.StartsWith("System.") &&
                    !param.IsDefined(typeof(NonDmoTypeAttribute), false) &&
                    !type.IsDefined(typeof(NonDmoTypeAttribute), true);
        }
    }

    #endregion

    #region NullValueAttribute / OneToManyAttribute

    /// <summary>
    /// 定义对象属性的值为null时在保存到数据库时的对应值
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NullValueAttribute : Attribute
    {
        /// <summary>
        /// Passed through as given; it is not checked against the property's type.
        /// </summary>
        private readonly object mNullValue;

        public NullValueAttribute(object nullValue)
        {
            this.mNullValue = nullValue;
        }

        public object NullValue
        {
            get { return mNullValue; }
        }
    }

    /// <summary>
    /// 一对多子对象
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OneToManyAttribute : Attribute, IJoinableFieldMapAttribute
    {
        /// <summary>
        /// Keeps the System.Type; DetailDmoType looks up its descriptor through TypeDesc.Get on
        /// each read.
        /// </summary>
        private readonly Type mDetailDmoType;
        private readonly string mSortProperty;
        private readonly bool mIsDesc;

        public OneToManyAttribute(Type detailDmoType)
            : this(detailDmoType, null)
        {
        }

        public OneToManyAttribute(Type detailDmoType, string sortProperty)
            : this(detailDmoType, sortProperty, false)
        {
        }

        public OneToManyAttribute(Type detailDmoType, string sortProperty, bool isDesc)
        {
            PCheck.IsNotNullA(detailDmoType, "detailDmoType");
            this.mDetailDmoType = detailDmoType;
            this.mSortProperty = sortProperty;
            this.mIsDesc = isDesc;
        }

        public ITypeDesc DetailDmoType
        {
            get { return TypeDesc.Get(mDetailDmoType); }
        }

        public string SortProperty
        {
            get { return mSortProperty; }
        }

        public bool IsDesc
        {
            get { return mIsDesc; }
        }

        /// <summary>
        /// Conditions come from the Join attributes on the same property, with the detail class on
        /// the right.
        /// </summary>
        JoinCondition[] IJoinableFieldMapAttribute.GetJoinConditions(ITypeDesc dmoClass, IPropertyDesc dmoProp)
        {
            return FieldMapBaseAttribute.GetJoinConditions(dmoClass, dmoProp, this.DetailDmoType);
        }
    }

    #endregion

    #region ReferenceToAttribute / RowVersionAttribute

    /// <summary>
    /// 标记一个指向对象引用的字段
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReferenceToAttribute : FieldMapBaseAttribute, IJoinableFieldMapAttribute
    {
        private readonly string mRefProperty;
        /// <summary>
        /// Resolved once in the constructor, so all later calls share the same descriptor.
        /// </summary>
        private readonly ITypeDesc mRefDmoClass;

        public ReferenceToAttribute(Type refType, string refProperty)
        {
            PCheck.IsNotNullA(refProperty, "valueColumn");
            mRefDmoClass = TypeDesc.Get(refType);
            this.mRefProperty = refProperty;
        }

        public string RefProperty
        {
            get { return mRefProperty; }
        }

        public ITypeDesc RefDmoClass
        {
            get { return mRefDmoClass; }
        }

        JoinCondition[] IJoinableFieldMapAttribute.GetJoinConditions(ITypeDesc dmoClass, IPropertyDesc dmoProp)
        {
            return GetJoinConditions(dmoClass, dmoProp, this.RefDmoClass);
        }

        /// <summary>
        /// Builds the referenced property's own field through that property's map attribute, then
        /// wraps it: the type converter comes from that field, and this field is select-only, needs
        /// a join, has no column of its own and is read-only. If the referenced property is itself
        /// a ReferenceTo, this method runs again for it.
        /// </summary>
        public override IDmoFieldInfo CreateDmoField(ITypeDesc dmoClass, IPropertyDesc dmoProp)
        {
            var refProp = RefDmoClass.Properties.ContainsKey(RefProperty) ? RefDmoClass.Properties[RefProperty] : null;
            PCheck.IsNotNull(refProp, "引用字段'{0}'.'{1}'所引用的属性'{2}'.'{3}'不存在", dmoProp.Owner.FullName, dmoProp.Name, RefDmoClass.FullName, RefProperty);
            // Throws even if the PCheck.IsNotNull check above returns without throwing.
            if (refProp == null)
            {
                throw new RallevexLibException("Internal error: 引用字段'{0}'.'{1}'所引用的属性'{2}'.'{3}'不存在", dmoProp.Owner.FullName, dmoProp.Name, RefDmoClass.FullName, RefProperty);
            }
            var refMapAttribute = DmoHelper.GetFieldMapAttribute(refProp);
            IDmoFieldInfo dmoField = refMapAttribute.CreateDmoField(RefDmoClass, refProp);
            return new DmoFieldInfo(dmoClass, dmoProp,
                GetTypeConverter(dmoProp, dmoField),
                new ReferenceToFieldSqlCreator(dmoProp.Owner, dmoProp, this),
                DmoFieldActionFlags.AsSelect | DmoFieldActionFlags.NeedJoin | DmoFieldActionFlags.NoColumn | DmoFieldActionFlags.Readonly,
                DmoFieldKind.reference, this);
        }

        /// <summary>
        /// When the property type equals the referenced field's type, that converter is reused as
        /// is. Otherwise the types must match after unwrapping Nullable, e.g. an int? property that
        /// references an int property gets the int converter wrapped in
        /// NullableTypeDmoTypeConverter.
        /// </summary>
        private IDmoTypeConverter GetTypeConverter(IPropertyDesc prop, IDmoFieldInfo refField)
        {
            if (prop.Type == refField.FieldType) return refField.TypeConverter;
            ITypeDesc type = prop.Type.UnWrapNullable();
            PCheck.Assert(type == refField.FieldType.UnWrapNullable(),
                   "引用字段'{0}'.'{1}'和所引用的属性'{2}'.'{3}'的类型不相容",
                   prop.Owner.FullName, prop.Name, RefDmoClass.FullName, RefProperty);
            return new NullableTypeDmoTypeConverter(refField.TypeConverter);
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RowVersionAttribute : FieldMapBaseAttribute
    {
        /// <summary>
        /// Uses the Int32 converter whatever the property's declared type is, and adds AsKey to the
        /// select, insert and update flags, with the column named after the property.
        /// </summary>
        public override IDmoFieldInfo CreateDmoField(ITypeDesc dmoClass, IPropertyDesc dmoProp)
        {
            PCheck.IsNotNullA(dmoProp, "dmoProp");

            return new DmoFieldInfo(dmoClass, dmoProp,
                BaseDmoTypeConverters.Get(TypeDesc.Get(typeof(Int32))),
                new MappedSqlFieldCreator(dmoProp.Name),
                DmoFieldActionFlags.AsSelect | DmoFieldActionFlags.AsInsert | DmoFieldActionFlags.AsUpdate | DmoFieldActionFlags.AsKey,
                DmoFieldKind.rowVersion, this);
        }
    }

    #endregion
}
