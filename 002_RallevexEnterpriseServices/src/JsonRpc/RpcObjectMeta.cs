/*
 * Builds and caches per-type metadata for JSON-RPC objects: the exposed property names, each one's
 * parsed RPC type and its default value. Get consults a shared concurrent cache, and on a miss
 * Create chooses a path. Business-object types combine their domain fields and one-to-many fields
 * with any extra properties marked RpcProperty, while RpcObject types use all their public
 * properties. Both paths build one instance of the type and read every property from it to derive
 * defaults and check read/write rules.
 */
namespace Rallevex.EnterpriseServices.JsonRpc
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using Rallevex.EnterpriseServices.DomainObjects2;
    using Rallevex.Utils;
    using Rallevex.Utils.Collections;
    using FendaVan.WebPluginFramework;

    [RpcObject]
    internal sealed class RpcObjectMeta
    {
        private readonly string mName;
        private readonly PropKeyedCollection mProperties;

        /// <summary>
        /// Shared by all callers and keyed by the exact Type, so each type is parsed once and then
        /// served from here.
        /// </summary>
        static readonly ConcurrentDictionary<Type, RpcObjectMeta> mDict = new ConcurrentDictionary<Type, RpcObjectMeta>();

        internal RpcObjectMeta(string name, IEnumerable<RpcPropertyMeta> props)
        {
            mName = name;
            mProperties = new PropKeyedCollection(props);
        }

        public string Name { get { return mName; } }
        public KeyedCollection<string, RpcPropertyMeta> Properties { get { return mProperties; } }

        public static RpcObjectMeta Get(Type type)
        {
            // Under concurrent first requests GetOrAdd may run Create more than once for a type,
            // but only one result is stored and returned to all callers.
            return mDict.GetOrAdd(type, Create);
        }

        private static RpcObjectMeta Create(Type type)
        {
            if (BOClassAttribute.IsBo(type))
            {
                return ParseAsDmo(type);
            }
            else if (RpcObjectAttribute.IsRpcObject(type))
            {
                // This class is itself marked RpcObject, so without this guard asking for its own
                // meta would scan its own properties.
                if (IsMetaDataType(type)) { throw new RallevexLibException("Can not get meta on RpcMetaObject itself"); }
                return ParseAsRpc(type);
            }
            else
            {
                PCheck.Fail("Rpc only support BOClass, RpcObject");
                // Ends this path with an exception, so the method never returns without a result.
                throw new RallevexLibException("internal error");
            }
        }

        static bool IsMetaDataType(Type type)
        {
            return type == typeof(RpcObjectMeta) || type == typeof(RpcPropertyMeta);
        }

        static RpcObjectMeta ParseAsDmo(Type type)
        {
            var boProps = GetDmoProperties(type).ToArray();
            // These names let GetRpcProperties reject an RpcProperty mark on a domain field, which
            // would otherwise add the same name twice to the keyed collection.
            var boPropNames = new HashSet<string>(boProps.Select(p => p.Name));
            var rpcProps = GetRpcProperties(type, boPropNames);
            var props = ScanProps(type, boProps.Concat(rpcProps));
            return new RpcObjectMeta(type.Name, props);
        }

        private static IEnumerable<PropertyInfo> GetRpcProperties(Type type, ISet<string> boProps)
        {
            return type.GetProperties().Where(p =>
                {
                    // The true argument also counts attributes inherited from base declarations.
                    bool useRpc = p.EIsDefined<RpcPropertyAttribute>(true);
                    PCheck.Assert(!useRpc || !boProps.Contains(p.Name), "RpcProperty should not mark on normal Dmo Property '{0}/{1}'", type.Name, p.Name);
                    return useRpc;
                });
        }

        static RpcObjectMeta ParseAsRpc(Type type)
        {
            var props = ScanProps(type, type.GetProperties());
            return new RpcObjectMeta(type.Name, props);
        }

        static IEnumerable<PropertyInfo> GetDmoProperties(Type type)
        {
            var dmoInfo = DmoInfo.Get(type);
            var names = dmoInfo.Fields.Select(x => x.Name);
            names = names.Concat(dmoInfo.OneToManyFields.Select(x => x.Name));
            return names.Select(type.GetProperty);
        }

        static IEnumerable<RpcPropertyMeta> ScanProps(Type type, IEnumerable<PropertyInfo> props)
        {
            object obj;
            try
            {
                // Passing true permits a non-public parameterless constructor; a type without one
                // raises MissingMethodException, which is rethrown with the type name.
                obj = Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException ex)
            {
                throw new RallevexLibException(ex, "RpcObject {0} must provide an default constructor, can be private", type);
            }
            // Select is deferred, so the property reads on this single instance run only when the
            // collection enumerates the sequence.
            return props.Select(x => CreatePropertyMeta(obj, x));
        }

        static RpcPropertyMeta CreatePropertyMeta(object obj, PropertyInfo prop)
        {
            IRpcType type = RpcType.Parse(prop.PropertyType);
            object defaultValue = null;

            // Simple types take whatever value the constructor leaves, e.g. a property initialised
            // to 5 records default 5.
            if (!RpcType.IsCompositeType(type.TypeString)) // normal simple type
            {
                defaultValue = prop.GetValue(obj, null);
            }
            else if (RpcType.IsList(type.TypeString))
            {
                // A list that is still null after construction must be settable. One the
                // constructor already created must be read-only, and it records DefaultValue.Empty
                // rather than the instance.
                if (prop.GetValue(obj, null) == null)
                {
                    PCheck.Assert(prop.CanRead && prop.CanWrite, "Nullable list rpc property must writable. {0}/{1}", prop.DeclaringType, prop.Name);
                }
                else
                {
                    PCheck.Assert(prop.CanRead && !prop.CanWrite, "Nullable list rpc property must be readonly. {0}/{1}", prop.DeclaringType, prop.Name);
                    defaultValue = DefaultValue.Empty;
                }
            }
            else if (RpcType.IsDict(type.TypeString))
            {
                // Dictionaries follow the same null-writable versus created-readonly rule as
                // lists.
                if (prop.GetValue(obj, null) == null)
                {
                    PCheck.Assert(prop.CanRead && prop.CanWrite, "Nullable dict rpc property must writable. {0}/{1}", prop.DeclaringType, prop.Name);
                }
                else
                {
                    PCheck.Assert(prop.CanRead && !prop.CanWrite, "Nullable dict rpc property must be readonly. {0}/{1}", prop.DeclaringType, prop.Name);
                    defaultValue = DefaultValue.Empty;
                }
            }
            else if (RpcType.IsRpcObject(type.TypeString))
            {
                // A nested RPC object left null keeps a null default; a constructed one is
                // recorded only as DefaultValue.Empty.
                if (prop.GetValue(obj, null) == null)
                {
                    // if property is nullable, then do nothing.
                }
                else
                {
                    defaultValue = DefaultValue.Empty;
                }
            }
            else if (RpcType.IsObject(type.TypeString))
            {
                // Plain object properties must be settable and must start as null.
                PCheck.Assert(prop.CanRead && prop.CanWrite, "object rpc property must writable. {0}/{1}", prop.DeclaringType, prop.Name);
                var val = prop.GetValue(obj, null);
                // Currently, we only support nullable
                PCheck.IsNull(val, "object rpc property default value must be null. {0}/{1}", prop.DeclaringType, prop.Name);
            }

            // Composite kinds matched by none of the branches above fall through with a null
            // default.
            return new RpcPropertyMeta(prop.Name, type, defaultValue);
        }

        sealed class PropKeyedCollection : KeyedCollection<string, RpcPropertyMeta>
        {
            public PropKeyedCollection(IEnumerable<RpcPropertyMeta> props)
                : base(StringComparer.Ordinal)
            {
                this.EAddRange(props);
            }

            protected override string GetKeyForItem(RpcPropertyMeta item)
            {
                // Items are keyed by property name, so adding two properties with the same name
                // makes KeyedCollection throw.
                return item.Name;
            }
        }
    }
}
