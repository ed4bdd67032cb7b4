/*
 * Gives a dynamic object whose members come from server metadata, not from CLR declarations. The
 * constructor gets the RpcObjectMeta for the type and creates one Slot per property. Dynamic
 * member access, Get and Set all read and write those slots, and every write is checked against
 * the slot's CLR type. Each slot also tracks whether it changed since the last AcceptChanges;
 * Modified combines these flags, and ManyList relies on them for its change sets.
 */
namespace Rallevex.JsonRpc.Client {
    using System;
    using System.Dynamic;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.CSharp.RuntimeBinder;

    /// <summary>
    /// 通用的RpcObject
    /// 提供这么一种能力，可以有元数据指定成员，但对外是动态的
    ///     这样服务端宿主编译后变更了元数据（提供成员），
    ///       仅凭借元数据还能访问这个变更部分。
    ///       虽然不含有Clr的成员定义，但效果跟真的成员一样
    /// </summary>
    public sealed class RpcObject : DynamicObject, IHasRpcTypeString {
        private readonly JsonRpcClient mClient;
        internal readonly string mRpcType;
        private readonly RpcObjectMeta mMeta;
        private readonly Dictionary<string, Slot> mSlots;

        /// <summary>
        /// 只有内部类型能够使用这个构造方法
        /// </summary>
        private RpcObject(JsonRpcClient client, string rpcType, RpcObjectMeta meta) {
            mClient = client;
            mRpcType = rpcType;
            mMeta = meta;

            // Duplicate property names are rejected with a message listing the names seen so far,
            // before ToDictionary could throw its own less descriptive error.
            var set = new HashSet<string>();
            foreach (var x in meta.Properties) {
                if (set.Contains(x.Name)) {
                    throw new Exception(x.Name + " duplication " + string.Join(";", set));
                }
                set.Add(x.Name);
            }

            // Each slot's starting value depends on the property kind chosen in Slot.Create.
            mSlots = meta.Properties.ToDictionary(x => x.Name, x => Slot.Create(client, x));
        }

        public RpcObject(JsonRpcClient client, string rpcType)
            : this(client, rpcType, client.GetRpcObjectMeta(rpcType)) {
        }


        /// <summary>
        /// Uses RpcFacade.Default as the client.
        /// </summary>
        public RpcObject(string rpcType)
            : this(RpcFacade.Default, rpcType) {
        }

        /// <summary>获取对象的数据成员描述</summary>
        public RpcObjectMeta Meta {
            get { return mMeta; }
        }

        /// <summary>
        /// 得到 propName 代表的属性值
        /// 这与 C# 的动态属性取值一样，但避免使用 dynamic 进行动态调用，可采用此方法
        /// </summary>
        public T Get<T>(string propName) {
            object result;
            if (TryGetValue(propName, out result)) {
                // A plain cast with no conversion: a stored int read as long throws
                // InvalidCastException, and a null value read as a non-nullable value type also
                // throws.
                return (T)result;
            }
            else {
                throw CanNotFindProperty(propName);
            }
        }

        /// <summary>
        /// 设置 propName 代表的属性值为 val
        /// 这与 C# 的动态属性赋值一样，但避免使用 dynamic 进行动态调用，可采用此方法
        /// </summary>
        public void Set<T>(string propName, T val) {
            // Set goes through the same type check as dynamic assignment.
            if (!TrySetValue(propName, val)) {
                throw CanNotFindProperty(propName);
            }
        }

        /// <summary>
        /// 重写基类的动态取值方法，这样可以支持动态属性取值
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result) {
            if (TryGetValue(binder.Name, out result)) {
                return true;
            }
            else {
                // Unknown names fall back to DynamicObject, which returns false, so the runtime
                // binder reports the missing member.
                return base.TryGetMember(binder, out result);
            }
        }

        /// <summary>
        /// 重写基类的动态赋值方法，这样可以支持动态属性赋值
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value) {
            if (TrySetValue(binder.Name, value)) {
                return true;
            }
            else {
                return base.TrySetMember(binder, value);
            }
        }

        private bool TryGetValue(string name, out object result) {
            Slot slot;
            if (mSlots.TryGetValue(name, out slot)) {
                result = slot.Value;
                return true;
            }
            else {
                result = null;
                return false;
            }
        }

        private bool TrySetValue(string name, object value) {
            Slot slot;
            if (mSlots.TryGetValue(name, out slot)) {
                CheckPropertyValue(name, slot, value);
                slot.Value = value;
                return true;
            }
            else {
                return false;
            }
        }

        private void CheckPropertyValue(string name, Slot slot, object value) {
            // Null is accepted for every property, but a non-null value must already be an
            // instance of the slot type. Setting 5L into an Int32 property therefore throws
            // RpcObjectValueException and is not converted.
            if (value != null && !slot.Type.IsInstanceOfType(value)) {
                var msg = "'{0}' property type should be {1}, not {2}";
                // The message shows the metadata type string, not the CLR type.
                var meta = mMeta.Properties.First(x => x.Name == name);
                msg = string.Format(msg, name, meta.Type, value.GetType());
                throw new RpcObjectValueException(msg);
            }
        }

        internal bool Modified {
            get {
                // True if any slot reports a change. List, dictionary and nested RpcObject
                // properties never do; ManyList properties report their list's tracking.
                return mSlots.Values.Any(x => x.Modified);
            }
        }

        internal void AcceptChanges() {
            // Resets every slot's baseline; ManyList slots pass this on to their lists, and the
            // lists pass it on to each item.
            mSlots.Values.ForEach(x => x.AcceptChanges());
        }

        private static Exception CanNotFindProperty(string propName) {
            return new RuntimeBinderException("Can not find property: " + propName);
        }

        string IHasRpcTypeString.TypeString {
            get { return mRpcType; }
        }

        Protocol IHasRpcTypeString.Protocol {
            get {
                return mClient.Protocol;
            }
        }

        private abstract class Slot {
            private object mValue;
            /// <summary>
            /// Baseline that change-tracking slots compare against the current value.
            /// </summary>
            protected object OldValue;
            public readonly Type Type;

            protected Slot(Type type, object value, object oldValue) {
                Type = type;
                mValue = value;
                OldValue = oldValue;
            }

            public virtual object Value {
                get { return mValue; }
                set { mValue = value; }
            }

            public abstract bool Modified { get; }
            public abstract void AcceptChanges();

            public static Slot Create(JsonRpcClient client, RpcPropertyMeta meta) {
                // The client parses the metadata type string into the CLR type that decides the
                // slot kind.
                var type = client.Parse(meta.Type).Type;
                var defaultValue = meta.DefaultValue;
                // Checked in this order: list or dictionary, nested RpcObject, ManyList, then any
                // other type as a simple value that starts at the metadata default.
                return AsListOrDict(type) ?? AsRpcObject(type) ?? AsManyList(type, meta) ?? new SimpleSlot(type, defaultValue);
            }

            private static Slot AsManyList(Type type, RpcPropertyMeta meta) {
                if (Helper.IsManyList(type)) {
                    return new ManyListSlot(type, meta.Type);
                }
                else {
                    return null;
                }
            }

            private static Slot AsRpcObject(Type type) {
                if (Helper.IsRpcObject(type)) {
                    // Nested object properties start as null.
                    return new NotAllowTrackSlot(type, null);
                }
                else {
                    return null;
                }
            }

            private static Slot AsListOrDict(Type type) {
                if (Helper.IsListOrDict(type)) {
                    // Each such property gets its own new instance, which requires a public
                    // parameterless constructor on the type.
                    var instance = Activator.CreateInstance(type);
                    return new NotAllowTrackSlot(type, instance);
                }
                else {
                    return null;
                }
            }
        }

        private sealed class SimpleSlot : Slot {
            /// <summary>
            /// Value and baseline both start at the metadata default, so a fresh object is
            /// unmodified.
            /// </summary>
            public SimpleSlot(Type type, object value)
                : base(type, value, value) {
            }

            public override bool Modified {
                get {
                    // Uses object.Equals, so boxed values compare by value: changing 5 to 6 and
                    // back to 5 counts as unmodified.
                    return !Equals(OldValue, Value);
                }
            }

            public override void AcceptChanges() {
                OldValue = Value;
            }
        }

        private sealed class NotAllowTrackSlot : Slot {
            public NotAllowTrackSlot(Type type, object value)
                : base(type, value, null) {
            }

            /// <summary>
            /// Always reports unmodified, so changes inside these values never make the owner
            /// Modified.
            /// </summary>
            public override bool Modified {
                get {
                    NotSupportModifyTrack();
                    return false;
                }
            }

            private static void NotSupportModifyTrack() {
            }

            public override void AcceptChanges() {
                NotSupportModifyTrack();
            }
        }

        /// <summary>
        /// rpcObject之间的一对多关系
        /// </summary>
        private sealed class ManyListSlot : Slot {
            /// <summary>
            /// Starts with an empty ManyList whose item type RpcType.GetManyListItemType derives
            /// from the property's metadata type string.
            /// </summary>
            public ManyListSlot(Type type, string itemType) : base(type, Create(itemType), null) {
            }

            public override bool Modified {
                get {
                    return List.Modified;
                }
            }

            public override void AcceptChanges() {
                List.AcceptChanges();
            }

            private ManyList List {
                get { return (ManyList)Value; }
            }

            private static ManyList Create(string rpcType) {
                var itemType = RpcType.GetManyListItemType(rpcType);
                return new ManyList(itemType);
            }
        }
    }
}
