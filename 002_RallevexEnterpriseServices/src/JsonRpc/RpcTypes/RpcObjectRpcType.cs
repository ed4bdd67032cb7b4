using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;
using Rallevex.Json;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;
using FendaVan.WebPluginFramework;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
    /// <summary>
    /// Converts one specific class, given as boClass, to and from a JSON object.
    /// </summary>
    internal sealed class RpcObjectRpcType : ErtObjectRpcType {
        private readonly Type mBoClass;
        /// <summary>
        /// The factory is chosen once per class, but FromJson calls it for every object read,
        /// because each adapter holds the state of a single object under construction.
        /// </summary>
        private readonly Func<RpcObjectRpcType, BaseAdapter> mAdapterFactory;
        /// <summary>
        /// Filled on first use by the Meta property and cached after that.
        /// </summary>
        private RpcObjectMeta mMeta;

        public RpcObjectRpcType(Type boClass) {
            mBoClass = boClass;
            mAdapterFactory = CreateAdapterFactory(boClass);
        }

        /// <summary>
        /// Checks in order: a domain-object class gets DmoAdapter, then a class with a
        /// JsonConstructor-marked constructor gets CustomContRpcAdapter, and anything else gets the
        /// property-setting RpcObjectAdapter.
        /// </summary>
        private static Func<RpcObjectRpcType, BaseAdapter> CreateAdapterFactory(Type boClass) {
            return AsBO(boClass) ?? AsHasJsonContRpc(boClass) ?? RpcAdapterFactory;
        }

        private static Func<RpcObjectRpcType, BaseAdapter> AsHasJsonContRpc(Type boClass) {
            // SingleOrDefault throws if more than one constructor carries the attribute, so a
            // class may mark at most one.
            var cont = boClass.GetConstructors().SingleOrDefault(x => x.EIsDefined<JsonConstructorAttribute>(true));
            if (cont != null) {            
                return x => new CustomContRpcAdapter(x, cont);
            }

            return null;
        }

        private static RpcObjectAdapter RpcAdapterFactory(RpcObjectRpcType owner) {
            return new RpcObjectAdapter(owner);
        }

        private static Func<RpcObjectRpcType, BaseAdapter> AsBO(Type boClass) {
            if (BOClassAttribute.IsBo(boClass)) {
                return x => new DmoAdapter(x);
            }

            return null;
        }

        public override Type Type {
            get { return mBoClass; }
        }

        public override object FromJson(ForwardReader reader) {
            return JsonHelper.ReadObject(reader, mAdapterFactory(this));
        }

        public override void ToJson(JsonWriter writer, object val) {
            // DefaultValue.Empty is compared by reference as a sentinel and produces "{}".
            if (val == DefaultValue.Empty) {
                writer.EmptyObject();
            } else {
                writer.BeginObject();
                // The runtime type must be exactly boClass; a subclass instance fails this assert.
                PCheck.Assert(val.GetType() == mBoClass);
                // Properties are written in Meta order. Skipped ones are left out of the output
                // entirely, so the reading side falls back to its own defaults for them.
                foreach (var prop in Meta.Properties) {
                    var propVal = GetValue(val, mBoClass, prop.Name);
                    if (!ShouldIgnore(prop, propVal)) {
                        writer.WriteName(prop.Name);
                        prop.Type.ToJson(writer, propVal);
                    }
                }
                writer.EndObject();
            }
        }

        /// <summary>
        /// Many-lists are left out only when they have no items and no deleted objects, so pending
        /// deletions are still sent. Other properties are dropped when they are empty Empty-default
        /// collections or equal their declared default. Example: an int property with default 0 is
        /// omitted at 0 and written at 5.
        /// </summary>
        private static bool ShouldIgnore(RpcPropertyMeta prop, object val) {
            if (RpcType.IsManyList(prop.TypeString)) {
                var dmoList = (IDmoList)val;
                return dmoList.Count == 0 && dmoList.GetDeletedObjects().EIsEmpty();
            }

            if (IsNotNullEmptyListOrDictOrRpcObject(prop, val)) {
                return true;
            }

            return Equals(val, prop.DefaultValue);
        }

        private static bool IsNotNullEmptyListOrDictOrRpcObject(RpcPropertyMeta prop, object val) {
            // Only collection properties whose default is the Empty sentinel are left out for
            // being empty.
            if (prop.DefaultValue != DefaultValue.Empty) {
                return false;
            }

            return (RpcType.IsList(prop.TypeString) || RpcType.IsDict(prop.TypeString)) && ((ICollection)val).Count == 0;
        }

        private RpcObjectMeta Meta {
            get { return mMeta ?? (mMeta = RpcObjectMeta.Get(mBoClass)); }
        }

        /// <summary>
        /// Looks up the public property by name through reflection on every call.
        /// </summary>
        private static object GetValue(object obj, Type type, string propName) {
            var prop = type.GetProperty(propName);
            return prop.GetValue(obj, null);
        }

        /// <summary>
        /// GetHandler returns ReadProp for every key, so ReadObject's null-handler 400 never fires
        /// here. Each subclass decides in ReadProp how to treat unknown keys.
        /// </summary>
        private abstract class BaseAdapter : JsonHelper.IReadObjectAdapter<object> {
            protected readonly RpcObjectRpcType mOwner;
            public abstract object Result { get; }

            protected BaseAdapter(RpcObjectRpcType owner) {
                mOwner = owner;
            }

            public Action<ForwardReader, string> GetHandler(string key) {
                return ReadProp;
            }

            protected abstract void ReadProp(ForwardReader reader, string key);
        }

        /// <summary>
        /// Creates the domain object up front through DmoInfo and writes each field into it as its
        /// key arrives.
        /// </summary>
        private sealed class DmoAdapter : BaseAdapter {
            private readonly DmoInfo mDmoInfo;
            private readonly object mResult;
            private readonly Type mDmoClass;

            public DmoAdapter(RpcObjectRpcType owner)
                : base(owner) {
                mDmoClass = owner.mBoClass;
                mDmoInfo = DmoInfo.Get(owner.mBoClass);
                mResult = mDmoInfo.CreateInstance();
            }

            public override object Result {
                get { return mResult; }
            }

            /// <summary>
            /// Looks up the key in three places in turn. A DMO field is parsed with the RPC type of
            /// the field's .NET type. A one-to-many collection is filled in place. Any other key
            /// falls back to the Meta property and is set through reflection.
            /// </summary>
            protected override void ReadProp(ForwardReader reader, string key) {
                IDmoFieldInfo fieldInfo;
                if (mDmoInfo.Fields.TryGetValue(key, out fieldInfo)) {
                    var val = ReadProp(reader, fieldInfo);
                    fieldInfo.SetValue(mResult, val);
                } else {
                    var otmCol = mDmoInfo.OneToManyFields.SingleOrDefault(x => x.Name == key);
                    if (otmCol == null) {
                        var prop = mOwner.Meta.Properties[key];
                        var val = prop.Type.FromJson(reader);
                        mDmoClass.GetProperty(key).SetValue(mResult, val, null);
                    } else {
                        // The collection already belongs to the new instance, so IFillRpcType
                        // reads into that existing object instead of replacing it.
                        var rpcType = (IFillRpcType)RpcType.Parse(mDmoClass.GetProperty(otmCol.Name).PropertyType);
                        rpcType.FromJson(reader, otmCol.GetValue(mResult));
                    }
                }
            }

            private static object ReadProp(ForwardReader reader, IDmoFieldInfo prop) {
                var rpcType = RpcType.Parse(prop.FieldType.NeedDotNetType());
                return rpcType.FromJson(reader);
            }
        }

        /// <summary>
        /// Shared by the two reflection-based adapters: it reads a value using the RPC type that
        /// Meta records for the property.
        /// </summary>
        private abstract class BaseRpcObjectAdapter : BaseAdapter {
            protected BaseRpcObjectAdapter(RpcObjectRpcType owner)
                : base(owner) {
            }

            protected object DoReadProp(ForwardReader reader, string propName) {
                var prop = GetProp(propName);
                return prop.FromJson(reader);
            }

            /// <summary>
            /// An unknown property name is reported as 406, not as the 400 used for structural
            /// errors.
            /// </summary>
            private IRpcType GetProp(string propName) {
                try {
                    return mOwner.Meta.Properties[propName].Type;
                } catch (KeyNotFoundException) {
                    throw new RequestFormatException(406);
                }
            }
        }

        private sealed class RpcObjectAdapter : BaseRpcObjectAdapter {
            private readonly object mResult;

            public RpcObjectAdapter(RpcObjectRpcType owner)
                : base(owner) {
                // The true argument allows a non-public parameterless constructor.
                mResult = Activator.CreateInstance(owner.mBoClass, true);
            }

            public override object Result {
                get { return mResult; }
            }

            protected override void ReadProp(ForwardReader reader, string key) {
                var val = DoReadProp(reader, key);
                SetProp(key, val);
            }

            private void SetProp(string propName, object val) {
                var prop = mOwner.mBoClass.GetProperty(propName);
                var meta = mOwner.Meta.Properties[propName];
                // Empty-default properties are collections the object owns, so the parsed items
                // are copied into the instance returned by the getter, and no setter is needed.
                // Dictionary keys that already exist are overwritten. Empty-default values that
                // are neither a list nor a dict are not assigned.
                if (meta.DefaultValue == DefaultValue.Empty) {
                    //插入
                    if (RpcType.IsList(meta.TypeString)) {
                        var srcList = (IList)val;
                        var destList = (IList)prop.GetValue(mResult, null);
                        for (var i = 0; i < srcList.Count; ++i) {
                            destList.Add(srcList[i]);
                        }
                    } else if (RpcType.IsDict(meta.TypeString)) {
                        var srcDict = (IDictionary)val;
                        var destDict = (IDictionary)prop.GetValue(mResult, null);
                        foreach (var k in srcDict.Keys) {
                            destDict[k] = srcDict[k];
                        }
                    }
                } else {
                    // Every other property must have a setter.
                    PCheck.Assert(prop.CanWrite, "Property {0}.{1} can not write", mOwner.mBoClass.FullName, propName);
                    prop.SetValue(mResult, val, null);
                }
            }
        }

        /// <summary>
        /// Buffers the parsed values by key and calls the marked constructor only when Result is
        /// read. Each read of Result invokes the constructor again.
        /// </summary>
        private sealed class CustomContRpcAdapter : BaseRpcObjectAdapter {
            private readonly ConstructorInfo mCont;
            private readonly Dictionary<string, object> mPropValues;

            public CustomContRpcAdapter(RpcObjectRpcType owner, ConstructorInfo cont)
                : base(owner) {
                mCont = cont;
                // The case-insensitive comparer lets the JSON key "Name" match the parameter
                // "name". Add throws on a repeated key, including one that differs only in case.
                mPropValues = new Dictionary<string, object>(owner.Meta.Properties.Count, StringComparer.OrdinalIgnoreCase);
            }

            public override object Result {
                get {
                    var paramValues = from p in mCont.GetParameters() select GetParameterValue(p);
                    return mCont.Invoke(paramValues.ToArray());
                }
            }

            /// <summary>
            /// Uses the parsed JSON value if there is one. Otherwise it takes the parameter's own
            /// default, where DBNull.Value means none is declared, and then the Meta default of the
            /// matching property. If that default is Empty, a new instance of the parameter type is
            /// created. Example: a missing "items" parameter looks up property "Items", and an
            /// Empty default yields a new empty collection.
            /// </summary>
            private object GetParameterValue(ParameterInfo p) {
                object val;
                if (!mPropValues.TryGetValue(p.Name, out val)) {
                    val = p.DefaultValue;
                    if (val == DBNull.Value) {
                        var propName = toPropName(p.Name);
                        val = mOwner.Meta.Properties[propName].DefaultValue;
                    }

                    if (val == DefaultValue.Empty) {
                        val = Activator.CreateInstance(p.ParameterType);
                    }
                }

                return val;
            }

            private static string toPropName(string paramName) {
                // Upper-cases only the first character, so "userId" becomes "UserId".
                return char.ToUpperInvariant(paramName[0]) + paramName.Substring(1);
            }

            protected override void ReadProp(ForwardReader reader, string key) {
                var val = DoReadProp(reader, key);
                mPropValues.Add(key, val);
            }
        }
    }
}
