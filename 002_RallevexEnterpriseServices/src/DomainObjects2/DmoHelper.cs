/*
 * Describes domain-object properties and identities for the DomainObjects2 layer. DmoHelper sorts
 * properties into plain mapped fields and one-to-many fields by their attributes, and maps DBNull
 * to null. It also folds the types of several query expressions into one common type. DmoIdentity
 * pairs a class descriptor with a frozen key hash, and it precomputes a hash code that does not
 * survive serialization. DmoFieldInfo gathers per-property mapping metadata once in its
 * constructor: key kind, action flags, join conditions and a converter adjusted for a declared
 * null value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;
using Rallevex.Utils.TypeDescs;
using Rallevex.Utils;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using System.Collections;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    static class DmoHelper {

        #region DmoProperty

        /// <summary>
        /// Lazily keeps only properties carrying neither NonDmoPropertyAttribute nor
        /// OneToManyAttribute.
        /// </summary>
        public static IEnumerable<IPropertyDesc> GetDmoProperties(IEnumerable<IPropertyDesc> props) {
            return props.Where(IsDmoProperty);
        }

        static bool IsDmoProperty(IPropertyDesc prop) {
            return !MarkedAsNonDmoProperty(prop) && !MarkedAsOneToMany(prop);
        }

        /// <summary>
        /// A property marked with both NonDmoPropertyAttribute and OneToManyAttribute counts as
        /// neither a DMO property nor a one-to-many field.
        /// </summary>
        public static bool IsOneToManyField(IPropertyDesc prop) {
            return !MarkedAsNonDmoProperty(prop) && MarkedAsOneToMany(prop);
        }

        static bool MarkedAsOneToMany(IPropertyDesc prop) {
            return prop.IsDefined<OneToManyAttribute>();
        }

        static bool MarkedAsNonDmoProperty(IPropertyDesc prop) {
            return prop.IsDefined<NonDmoPropertyAttribute>();
        }

        /// <summary>
        /// Properties without any FieldMapBaseAttribute fall back to the shared
        /// DirectFieldMapAttribute.Default instance.
        /// </summary>
        public static FieldMapBaseAttribute GetFieldMapAttribute(IPropertyDesc prop) {
            FieldMapBaseAttribute result = prop.GetAttribute<FieldMapBaseAttribute>();
            return result ?? DirectFieldMapAttribute.Default;
        }
        #endregion
        /// <summary>
        /// Only DBNull.Value is translated; null and every other value pass through unchanged.
        /// </summary>
        public static object MapDBNullToNull(object dbval) {
            if (object.ReferenceEquals(DBNull.Value, dbval)) return null;
            return dbval;
        }

        #region Type Coersion

        /// <summary>
        /// Built once at type initialization, and the array order matters: GetTypeClass asks
        /// NumberTypeClass before StringTypeClass.
        /// </summary>
        static readonly IEnumerable<ITypeClass> mTypeClasses = CreateTypeClasses();

        /// <summary>
        /// Collects each expression's ExpressionType and delegates to the Type overload.
        /// </summary>
        public static Type Coercion(params IDQExpression[] expressions) {
            return Coercion(Array.ConvertAll(expressions, x => x.ExpressionType));
        }

        /// <summary>
        /// Folds left to right, seeded with the first type, which is then combined with itself and
        /// returned as is. An empty array makes First throw. Example: (int, long?) unwraps long? to
        /// long, NumberTypeClass ranks int 3 and long 4, giving long, which is then rewrapped as
        /// long?.
        /// </summary>
        public static Type Coercion(params Type[] types) {
            // The type class is chosen from x when possible and otherwise from y, so the result
            // can depend on argument order.
            Func<Type, Type, Type> doCoercion = (x, y) => {
                ITypeClass tc = GetTypeClass(x, y);
                return tc.Coercion(x, y);
            };
            Func<Type, Type, Type> doCoercion2 = (x, y) => {
                // A null type combined with another yields the other's nullable form. Two nulls
                // return null from the first check.
                if (x == y) return x;
                if (x == null) return y.MakeNullableType();
                if (y == null) return x.MakeNullableType();
                bool xIsNullable = UnWrapNullable(ref x);
                bool yIsNullable = UnWrapNullable(ref y);
                Type result;
                if (x == y) {
                    result = x;
                } else {
                    // The reverse attempt is needed for pairs like (int, string). x=int selects
                    // NumberTypeClass, which returns null because string has no rank. (string,
                    // int) then selects StringTypeClass and yields string.
                    result = doCoercion(x, y);
                    if (result == null) {
                        result = doCoercion(y, x);
                        if (result == null)
                            throw new RallevexLibException("{0} can not coercion with {1}", x, y);
                    }
                }
                // Nullability is stripped for the comparison and restored if either input had it.
                if (xIsNullable || yIsNullable) result = result.MakeNullableType();
                return result;
            };
            return types.Aggregate(types.First(), doCoercion2);
        }

        /// <summary>
        /// Replaces t with its underlying type and reports whether it was nullable.
        /// </summary>
        static bool UnWrapNullable(ref Type t) {
            if (t.IsNullableType()) {
                t = t.UnWrapNullable();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws when neither type is recognized by any class, so doCoercion2's reverse attempt
        /// never runs for such pairs.
        /// </summary>
        static ITypeClass GetTypeClass(Type x, Type y) {
            ITypeClass tc;
            tc = mTypeClasses.FirstOrDefault(tc1 => tc1.IsClass(x));
            if (tc != null) return tc;
            tc = mTypeClasses.FirstOrDefault(tc1 => tc1.IsClass(y));
            if (tc != null) return tc;
            throw new RallevexLibException("{0} can not coercion with {1}", x, y);
        }

        static IEnumerable<ITypeClass> CreateTypeClasses() {
            return new ITypeClass[] {
                new NumberTypeClass(),
                new StringTypeClass()
            };
        }

        [ContractClass(typeof(ITypeClassContract))]
        interface ITypeClass {
            Type Coercion(Type x, Type y);
            bool IsClass(Type x);
        }

        /// <summary>
        /// Ranks numeric-like types by width. bool is lowest, double is highest, and money sits
        /// between long and decimal. LookupValue and named values rank with int, and EntityKey
        /// ranks with long. Example: short (2) with decimal (6) gives decimal.
        /// </summary>
        sealed class NumberTypeClass : ITypeClass {
            public Type Coercion(Type x, Type y) {
                int xidx = GetTypeIndex(x);
                int yidx = GetTypeIndex(y);
                // A non-numeric partner makes this class decline, letting Coercion retry in
                // reverse order.
                if (xidx == -1 || yidx == -1)
                    return null;
                // On equal ranks, such as int and LookupValue (both 3), y wins.
                return xidx > yidx ? x : y;
            }

            private static int GetTypeIndex(Type type) {
                if (type == typeof(bool))
                    return 0;
                if (type == typeof(byte))
                    return 1;
                if (type == typeof(short))
                    return 2;
                if (type == typeof(int))
                    return 3;
                if (type == typeof(long))
                    return 4;
                if (type.IsMoneyType())
                    return 5;
                if (type == typeof(decimal))
                    return 6;
                if (type == typeof(double))
                    return 7;
                if (type == typeof(LookupValue))
                    return 3;
                if (type.IsNamedValueType())
                    return 3;
                if (type == typeof(EntityKey))
                    return 4;
                return -1;
            }

            public bool IsClass(Type x) {
                return GetTypeIndex(x) != -1;
            }
        }

        /// <summary>
        /// Once selected, it coerces any pair to string.
        /// </summary>
        sealed class StringTypeClass : ITypeClass {
            public Type Coercion(Type x, Type y) {
                return typeof(string);
            }

            public bool IsClass(Type x) {
                return typeof(string) == x;
            }
        }

        /// <summary>
        /// Carries the Code Contracts preconditions attached to ITypeClass. Only IsClass declares
        /// one, requiring a non-null type.
        /// </summary>
        abstract class ITypeClassContract : ITypeClass {
            public Type Coercion(Type x, Type y) {
                return x;
            }

            public bool IsClass(Type x) {
                Contract.Requires(x != null);
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Identity of a domain object: its class descriptor plus its key values. The hash is the class
    /// hash plus the sum of key value hashes, so key order does not affect it.
    /// </summary>
    [Serializable]
    public sealed class DmoIdentity : IDmoIdentity, IComparable {

        readonly ITypeDesc mDmoClass;
        readonly PropertyHash mKeys;
        /// <summary>
        /// Not serialized, so it is 0 after deserialization and GetHashCode then throws.
        /// </summary>
        [NonSerialized]
        int mHashCode;

        public DmoIdentity(ITypeDesc dmoClass, PropertyHash keys) {
            PCheck.IsNotNullA(dmoClass, "dmoClass");
            PCheck.IsNotNullA(keys, "keys");
            mDmoClass = dmoClass;
            mKeys = keys;
            // Freezes the caller's PropertyHash, because this instance keeps that same object. The
            // hash computed next stays valid only while the keys cannot change.
            mKeys.MarkReadOnly();
            UpdateHashcode();
        }

        public DmoIdentity(Type dmoClass, PropertyHash keys)
            : this(dmoClass.GetTypeDesc(), keys) {
        }

        public DmoIdentity(Type dmoClass, int id)
            : this(dmoClass, CreateKeys(id)) {
        }

        public DmoIdentity(Type dmoClass, string id)
            : this(dmoClass, CreateKeys(id)) {
        }

        public DmoIdentity(Type dmoClass, Guid id)
            : this(dmoClass, CreateKeys(id)) {
        }

        public DmoIdentity(Type dmoClass, long id)
            : this(dmoClass, CreateKeys(id)) {
        }

        /// <summary>
        /// Single-key identities always use the name "ID", the same name DmoFieldInfo.doGetKind
        /// treats as the default key.
        /// </summary>
        static PropertyHash CreateKeys(object id) {
            return new PropertyHash(1) { 
                { "ID", id } 
            };
        }

        public ITypeDesc DmoClass {
            get { return mDmoClass; }
        }

        public PropertyHash Keys {
            get { return mKeys; }
        }

        public override int GetHashCode() {
            if (mHashCode == 0)
                throw new ApplicationException("DmoIdentity还没有完成反序列化");
            return mHashCode;
        }

        void UpdateHashcode() {
            int result = DmoClass.GetHashCode();
            // Each key value must be non-null here, or GetHashCode is called on null.
            foreach (KeyValuePair<string, object> kv in Keys)
                result += kv.Value.GetHashCode();
            mHashCode = result;
        }

        /// <summary>
        /// The argument must be non-null. Non-DmoIdentity objects compare unequal, and class
        /// descriptors are compared by reference.
        /// </summary>
        public override bool Equals(object obj) {
            PCheck.IsNotNullA(obj, "obj");
            DmoIdentity dmoIdentity = obj as DmoIdentity;
            if (object.ReferenceEquals(dmoIdentity, null)) return false;
            return
                this.DmoClass == dmoIdentity.DmoClass &&
                this.Keys.Equals(dmoIdentity.Keys);
        }

        /// <summary>
        /// Both operands end up checked for null: id1 here and id2 by Equals, so comparing with
        /// null fails the check instead of returning false.
        /// </summary>
        public static bool operator ==(DmoIdentity id1, DmoIdentity id2) {
            PCheck.IsNotNullA(id1, "id1");
            return id1.Equals(id2);
        }

        public static bool operator !=(DmoIdentity id1, DmoIdentity id2) {
            PCheck.IsNotNullA(id1, "id1");
            return !id1.Equals(id2);
        }

        #region IComparable 成员

        /// <summary>
        /// Yields only 0 or 1, so it separates equal from unequal without defining an order.
        /// </summary>
        public int CompareTo(object obj) {
            if (this.Equals(obj))
                return 0;
            else
                return 1;
        }

        #endregion
    }

    /// <summary>
    /// Mapping metadata for one property of a domain class, fixed at construction.
    /// </summary>
    sealed class DmoFieldInfo : IDmoFieldInfo, INamedItem {

        readonly IPropertyDesc mPropertyInfo;
        readonly ITypeDesc mDmoClass;
        readonly FieldMapBaseAttribute mFieldMapAttr;
        readonly JoinCondition[] mJoinAttrs;

        readonly DmoFieldKind mKind;
        readonly IDmoTypeConverter mTypeConverter;
        readonly IDmoFieldSqlCreator mFieldSqlCreator;
        readonly DmoFieldActionFlags mActionFlags;
        readonly object mNullValue;

        internal DmoFieldInfo(ITypeDesc dmoClass, IPropertyDesc dmoProp, IDmoTypeConverter typeConverter,
            IDmoFieldSqlCreator sqlCreator, DmoFieldActionFlags actionFlags,
            DmoFieldKind kind, FieldMapBaseAttribute fieldMapAttr) {
            PCheck.IsNotNullA(dmoClass, "dmoClass");
            PCheck.IsNotNullA(dmoProp, "dmoProp");
            PCheck.IsNotNullA(typeConverter, "typeConverter");
            PCheck.IsNotNullA(sqlCreator, "sqlCreator");
            mPropertyInfo = dmoProp;
            mDmoClass = dmoClass;
            mFieldMapAttr = fieldMapAttr;
            // doGetKind reads mDmoClass and Name (through mPropertyInfo), so it must run after
            // both fields are assigned.
            this.mKind = doGetKind(kind);
            // Join conditions exist only for joinable field maps; otherwise GetJoinAttrs returns
            // null.
            var joinAttr = mFieldMapAttr as IJoinableFieldMapAttribute;
            if (joinAttr != null)
                mJoinAttrs = joinAttr.GetJoinConditions(dmoClass, dmoProp);
            mTypeConverter = WrapNullValue(dmoProp, typeConverter);
            mFieldSqlCreator = sqlCreator;
            mActionFlags = actionFlags;
            // Reads Kind, so it depends on mKind set above. Key fields drop InsertOnly and gain
            // AsKey.
            if ((Kind & DmoFieldKind.IsKey) != 0) {
                mActionFlags &= ~DmoFieldActionFlags.InsertOnly;
                mActionFlags |= DmoFieldActionFlags.AsKey;
            }
            // Identity keys are generated by the database, so they are never inserted or updated.
            if (Kind == DmoFieldKind.identitykey)
                mActionFlags &= ~(DmoFieldActionFlags.Update | DmoFieldActionFlags.AsInsert);
            mNullValue = GetNullValue(dmoProp);
        }

        static object GetNullValue(IPropertyDesc dmoProp) {
            NullValueAttribute attr = dmoProp.GetAttribute<NullValueAttribute>();
            if (attr != null) return attr.NullValue;
            return null;
        }

        /// <summary>
        /// With a NullValueAttribute, the declared null value is converted to the property type and
        /// then to its database form by the base converter for that type. The given converter is
        /// wrapped together with that database value.
        /// </summary>
        static IDmoTypeConverter WrapNullValue(IPropertyDesc dmoProp, IDmoTypeConverter converter) {
            NullValueAttribute attr = dmoProp.GetAttribute<NullValueAttribute>();
            if (attr != null) {
                var converter2 = DmoTypeConverters.BaseDmoTypeConverters.Get(dmoProp.Type);
                object valueInDb = converter2.ToDB(Converter.ChangeType(attr.NullValue, dmoProp.Type));
                return new DmoTypeConverters.RemapDBNullDmoTypeConveter(converter, valueInDb);
            }
            return converter;
        }

        public ITypeDesc FieldType {
            get { return PropertyInfo.Type; }
        }


        public IPropertyDesc PropertyInfo {
            get { return mPropertyInfo; }
        }

        public ITypeDesc DmoClass {
            get { return mDmoClass; }
        }


        public FieldMapBaseAttribute FieldMapAttr {
            get { return mFieldMapAttr; }
        }

        public object GetValue(object obj) {
            return PropertyInfo.GetValue(obj);
        }

        public JoinCondition[] GetJoinAttrs() {
            return mJoinAttrs;
        }

        public DmoFieldKind Kind {
            get { return mKind; }
        }

        /// <summary>
        /// A class-level KeyFieldAttribute naming this property decides the kind from its
        /// KeyGenType, and the first match wins. Example: KeyGenType.identity gives identitykey.
        /// Without a match, a property named "ID" with kind none becomes key, and every other kind
        /// is kept.
        /// </summary>
        DmoFieldKind doGetKind(DmoFieldKind kind) {
            IEnumerable<KeyFieldAttribute> attrs = mDmoClass.GetAttributes<KeyFieldAttribute>();
            foreach (var item in attrs)
                if (this.Name == item.KeyField) {
                    switch (item.KeyGenType) {
                        case KeyGenType.entityKey:
                            return DmoFieldKind.entityKey;
                        case KeyGenType.identity:
                            return DmoFieldKind.identitykey;
                        case KeyGenType.assigned:
                            return DmoFieldKind.key;
                        default:
                            PCheck.UnknownEnumValue(item.KeyGenType);
                            throw new RallevexLibException("Internal error: 2ef5d17e-07ae-411a-8ad3-b0cd9c67e34e");
                    }
                }
            if (kind == DmoFieldKind.none && this.Name == "ID")
                return DmoFieldKind.key;
            else
                return kind;
        }

        public string Name {
            get { return mPropertyInfo.Name; }
        }

        public IDmoTypeConverter TypeConverter {
            get { return mTypeConverter; }
        }

        public void SetValue(object dmoObj, object value) {
            PropertyInfo.SetValue(dmoObj, value);
        }

        public IDmoFieldSqlCreator FieldSqlCreator {
            get { return mFieldSqlCreator; }
        }

        public DmoFieldActionFlags ActionFlags {
            get { return mActionFlags; }
        }

        /// <summary>
        /// Looks up the column attribute from both the owning class and the property.
        /// </summary>
        public DBColumnAttributeBase GetDbColumn() {
            return DBColumnAttributeBase.GetAttribute(mDmoClass, PropertyInfo);
        }

        public object NullValue {
            get { return mNullValue; }
        }
    }
}
