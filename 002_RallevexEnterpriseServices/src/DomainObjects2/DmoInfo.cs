/*
 * Holds, for each Dmo type, how its properties map to database fields: the field list, keys,
 * mapped table name and SQL creator. All of it is built once in the private constructor and shared
 * through a static concurrent cache. The constructor also stacks wrapper factories around the
 * default insert, update and delete task factories: first per-field row-version and key wrappers,
 * then a one-to-many wrapper. Trigger and notification wrappers are added later, on first
 * registration. Backup, Restore, IsModified and GetChangeSet share one positional layout, an
 * object array in the order of the non-readonly fields. Watch lists live in static dictionaries
 * keyed by DmoInfo, and Reset clears them together with the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using Rallevex.EnterpriseServices.DomainObjects2.DmoInfos;
using Rallevex.EnterpriseServices.DomainObjects2.Notification;
using Rallevex.EnterpriseServices.DomainObjects2.Tasks;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// Dmo对象和数据库中对应表之间的映射关系<P>
    /// Dmo类型：它是一个纯粹的POCO，不依赖任何其他类型<P>  
    /// </summary>
    public sealed class DmoInfo
    {
        /// <summary>
        /// 获取某个类型的DmoClass
        /// </summary>
        /// <param name="dmoObj"></param>
        /// <returns></returns>
        public static DmoInfo Get(object dmoObj)
        {
            PCheck.IsNotNullA(dmoObj, "dmoObj");
            // Uses the runtime type, so an instance of a subclass gets the DmoInfo of that
            // subclass, not of the base type it is declared as.
            return Get(dmoObj.GetType());
        }

        /// <summary>
        /// 获取某个类型的DmoClass
        /// </summary>
        /// <param name="dmoClass"></param>
        /// <returns></returns>
        public static DmoInfo Get(ITypeDesc dmoClass)
        {
            // Passing a DmoInfo through the object overload would land here with DmoInfo's own
            // type, which is not a Dmo class.
            PCheck.Assert(dmoClass != TypeDesc.Get(typeof (DmoInfo)), "Please don't call DmoInfo.Get(dmoInfo)");
            // Registers Reset on each call, so a global reset clears the cache and all watch
            // dictionaries below.
            ResetUtil.Add(Reset);
            // With ConcurrentDictionary, two threads asking for a new type at once may both run
            // the constructor, but only one instance is stored and returned to both.
            return mDmoInfoCache.GetOrAdd(dmoClass, x => new DmoInfo(x));
        }

        /// <summary>
        /// 获取某个类型的DmoClass
        /// </summary>
        /// <param name="dmoClass"></param>
        /// <returns></returns>
        public static DmoInfo Get(Type dmoClass)
        {
            return Get(TypeDesc.Get(dmoClass));
        }

        public Rallevex.Utils.TypeDescs.ITypeDesc DmoClass
        {
            get { return mDmoClass; }
        }

        /// <summary>
        /// 字段映射信息
        /// </summary>
        public IStringKeyedCollection<IDmoFieldInfo> Fields
        {
            get { return mFields; }
        }

        /// <summary>
        /// 表中的关键字
        /// </summary>
        public IList<IDmoFieldInfo> Keys
        {
            get { return mKeys; }
        }

        /// <summary>
        /// 对应的数据库表的名字
        /// </summary>
        public string MappedDBObject
        {
            get { return mMappedDBObject; }
        }

        /// <summary>
        /// SQL语句生成器
        /// </summary>
        internal IDmoSqlCreator SqlCreator
        {
            get { return mSqlCreator; }
        }

        public object CreateInstance()
        {
            return DmoClass.CreateInstance();
        }

        /// <summary>
        /// Enumeration order follows mFields, which is a fixed read-only list, so every call yields
        /// the fields in the same order that the backup array depends on.
        /// </summary>
        IEnumerable<IDmoFieldInfo> GetNonReadonlyFields()
        {
            return Fields.Where(x => !x.IsReadonly());
        }

        /// <summary>
        /// 备份现场
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal object Backup(object obj)
        {
            // Example: for fields A (readonly), B and C, the result is the array [B value, C
            // value].
            return GetNonReadonlyFields().Select(x => x.GetValue(obj)).ToArray();
        }

        /// <summary>
        /// 恢复现场
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        internal void Restore(object obj, object propSet)
        {
            // propSet must be an array made by Backup on this same DmoInfo, because index i is
            // matched to the i-th non-readonly field. A shorter array throws when the index runs
            // past its end.
            var retriever = (object[])propSet;
            var index = 0;
            foreach (var field in GetNonReadonlyFields())
            {
                field.SetValue(obj, retriever[index]);
                index++;
            }
        }

        /// <summary>
        /// 是否是被修改过
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="backupData"></param>
        /// <returns></returns>
        internal bool IsModified(object obj, object backupData)
        {
            var backup = (object[])backupData;
            // Pairs each saved value with its field in Backup order; Zip stops at the shorter
            // side. Object.Equals compares boxed values by value, so a saved 5 against a current 5
            // counts as unchanged.
            return backup.Zip(GetNonReadonlyFields(), (o, field) => !Equals(field.GetValue(obj), o))
                .Any(Functional.Same<bool>);
        }

        /// <summary>
        /// 获取变化集合. Key: 属性名, Value: 属性值
        /// </summary>
        /// <param name="obj">当前对象</param>
        /// <param name="backupData"></param>
        /// <returns>变化映射</returns>
        internal Dictionary<string, object> GetChangeSet(object obj, object backupData)
        {
            var ret = new Dictionary<string, object>();
            var originalDate = (object[]) backupData;
            // Values are matched to fields by position, as in IsModified.
            foreach (var tuple in EnumerableUtil.TupleZip(originalDate, GetNonReadonlyFields()))
            {
                var originalValue = tuple.Item1;
                var field = tuple.Item2;
                var curValue = field.GetValue(obj);
                // Only differing fields are recorded, and each stores the current value, not the
                // old one. Example: backup [1, "a"] and current [1, "b"] give a single entry, the
                // second field's name mapped to "b".
                if (!Equals(originalValue, curValue))
                {
                    ret.Add(field.Name, curValue);
                }
            }
            return ret;
        }

        #region Task Factory

        /// <summary>
        /// Each factory starts as the shared default and is replaced by wrappers that keep the
        /// previous factory inside them, so the last one assigned is the outermost and sees each
        /// task first.
        /// </summary>
        IDmoInserterFactory mInserterFactory = DefaultTasksFactory.Default;
        IDmoDeleterFactory mDeleterFactory = DefaultTasksFactory.Default;
        /// <summary>
        /// This field is replaced only when a row version field or one-to-many fields exist, or
        /// when delete triggers are registered.
        /// </summary>
        IDmoDeleterByIDFactory mDeleterByIDFactory = DefaultTasksFactory.Default;
        IDmoUpdaterFactory mUpdaterFactory = DefaultTasksFactory.Default;

        internal IDmoTask CreateInserter(object dmo)
        {
            return mInserterFactory.CreateInserter(dmo);
        }

        internal IDmoTask CreateDeleter(object dmoObject)
        {
            return mDeleterFactory.CreateDeleter(dmoObject);
        }

        internal IDmoTask CreateDeleter(IDmoIdentity id)
        {
            return mDeleterByIDFactory.CreateDeleter(id);
        }

        internal IDmoTask CreateUpdater(object dmoObject)
        {
            return mUpdaterFactory.CreateUpdater(dmoObject);
        }

        #endregion

        #region Triggers

        /// <summary>
        /// The first trigger registered in a list wraps the matching task factories, outside the
        /// wrappers made so far.
        /// </summary>
        void InitTriggers()
        {
            mBeforeInsertTriggers = new BeforeTriggerList(() => mInserterFactory = new BeforeTriggerInserterFactory(mInserterFactory, this));
            mAfterInsertTriggers = new AfterTriggerList(() => mInserterFactory = new AfterTriggerInsertFactory(mInserterFactory, this));
            mBeforeUpdateTriggers = new BeforeTriggerList(() => mUpdaterFactory = new BeforeTriggerUpdaterFactory(mUpdaterFactory, this));
            mAfterUpdateTriggers = new AfterTriggerList(() => mUpdaterFactory = new AfterTriggerUpdaterFactory(mUpdaterFactory, this));
            // Delete triggers wrap both the by-object and the by-ID deleter factories, so they
            // take part in both delete paths.
            mBeforeDeleteTriggers = new BeforeTriggerList(() =>
            {
                mDeleterFactory = new BeforeTriggerDeleteFactory(mDeleterFactory, this);
                mDeleterByIDFactory = new BeforeTriggerDeleteByIDFactory(mDeleterByIDFactory, this);
            });
            mAfterDeleteTriggers = new AfterTriggerList(() =>
            {
                mDeleterFactory = new AfterTriggerDeleteFactory(mDeleterFactory, this);
                mDeleterByIDFactory = new AfterTriggerDeleteByIDFactory(mDeleterByIDFactory, this);
            });
        }

        BeforeTriggerList mBeforeInsertTriggers;
        AfterTriggerList mAfterInsertTriggers;
        BeforeTriggerList mBeforeUpdateTriggers;
        AfterTriggerList mAfterUpdateTriggers;
        BeforeTriggerList mBeforeDeleteTriggers;
        AfterTriggerList mAfterDeleteTriggers;

        internal BeforeTriggerList BeforeInsertTriggers
        {
            get { return mBeforeInsertTriggers; }
        }

        internal AfterTriggerList AfterInsertTriggers
        {
            get { return mAfterInsertTriggers; }
        }

        internal BeforeTriggerList BeforeUpdateTriggers
        {
            get { return mBeforeUpdateTriggers; }
        }

        internal AfterTriggerList AfterUpdateTriggers
        {
            get { return mAfterUpdateTriggers; }
        }

        internal BeforeTriggerList BeforeDeleteTriggers
        {
            get { return mBeforeDeleteTriggers; }
        }

        internal AfterTriggerList AfterDeleteTriggers
        {
            get { return mAfterDeleteTriggers; }
        }

        #endregion

        #region scan fields

        /// <summary>
        /// 扫描，构造DmoFieldInfos
        /// </summary>
        /// <param name="dmoClass"></param>
        /// <returns></returns>
        static StringKeyedCollection<IDmoFieldInfo> ScanFields(ITypeDesc dmoClass)
        {
            var x = dmoClass.Properties.Values;
            // Only properties picked by DmoHelper become fields, each built by its own field-map
            // attribute. The list is materialized and made read-only so its order stays fixed for
            // the positional backup array.
            var dmoFields = DmoHelper.GetDmoProperties(x)
                .Select(prop => DmoHelper.GetFieldMapAttribute(prop).CreateDmoField(dmoClass, prop));
            return new StringKeyedCollection<IDmoFieldInfo>(dmoFields.ToList().ReadOnly());
        }

        public IEnumerable<OneToManyFieldInfo> OneToManyFields
        {
            get { return mOneToManyFields; }
        }

        /// <summary>
        /// 扫描OneToMany
        /// </summary>
        /// <returns></returns>
        static IEnumerable<OneToManyFieldInfo> ScanOneToManyFields(ITypeDesc dmoClass)
        {
            var ret = from prop in dmoClass.Properties.Values
                      where DmoHelper.IsOneToManyField(prop)
                      select new OneToManyFieldInfo(dmoClass, prop);
            // Materialized so the property scan runs once, not on every enumeration of
            // OneToManyFields.
            return ret.ToArray();
        }
        #endregion

        #region OnChange notification
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dmoClass"></param>
        DmoInfo(ITypeDesc dmoClass)
        {
            mDmoClass = dmoClass;
            // Fields are scanned first because the key loop below walks them.
            mFields = ScanFields(dmoClass);
            mOneToManyFields = ScanOneToManyFields(dmoClass);

            // Without a class attribute the default one decides both the table name and the SQL
            // creator.
            var mapAttr = dmoClass.GetAttribute<DmoClassMapAttribute>() ?? DmoClassMapAttribute.Default;
            mMappedDBObject = mapAttr.GetMappedDBObject(dmoClass);
            mSqlCreator = mapAttr.Create(dmoClass);

            IDmoFieldInfo rowVersion = null;
            IDmoFieldInfo entityKeyIdField = null;
            IDmoFieldInfo identityKeyField = null;
            mKeys = new List<IDmoFieldInfo>();
            // Wrappers are applied in field order. For fields [Id as entityKey, Ver as
            // rowVersion], the inserter ends up as RowVersion(EntityKey(Default)); if the fields
            // were reversed, the EntityKey wrapper would be outermost.
            foreach (var field in mFields)
            {
                switch (field.Kind)
                {
                    case DmoFieldKind.rowVersion:
                        // Fails on a second row-version field; the first one is already stored in
                        // rowVersion.
                        PCheck.IsNull(rowVersion, "Dmo对象'{0}'定义了一个以上的RowVersion属性", dmoClass.FullName);
                        rowVersion = field;
                        // One object takes over all four roles, wrapping the current inserter,
                        // updater and deleter. It also replaces the by-ID deleter, which otherwise
                        // stays the default until one-to-many or delete triggers apply.
                        var rowVersionFactory = new RowVersionFactory(rowVersion, mInserterFactory, mUpdaterFactory, mDeleterFactory);
                        mInserterFactory = rowVersionFactory;
                        mUpdaterFactory = rowVersionFactory;
                        mDeleterFactory = rowVersionFactory;
                        mDeleterByIDFactory = rowVersionFactory;
                        break;

                    case DmoFieldKind.entityKey:
                        PCheck.IsNull(entityKeyIdField, "Dmo对象'{0}'定义了一个以上的EntityKey属性", dmoClass.FullName);
                        entityKeyIdField = field;
                        // Entity and identity keys only change how inserts run; updates and
                        // deletes keep their factories. Each is also listed as a key.
                        mInserterFactory = new EntityKeyInserterFactory(mInserterFactory, entityKeyIdField);
                        mKeys.Add(field);
                        break;

                    case DmoFieldKind.identitykey:
                        PCheck.IsNull(identityKeyField, "Dmo对象'{0}'定义了一个以上的Identity属性", dmoClass.FullName);
                        identityKeyField = field;
                        mInserterFactory = new IdentityEntityInserterFactory(mInserterFactory, identityKeyField);
                        mKeys.Add(field);
                        break;

                    // A plain key is only listed. Other field kinds fall through without touching
                    // any factory.
                    case DmoFieldKind.key:
                        mKeys.Add(field);
                        break;
                }
            }

            // Keys keep field order and become read-only once the scan is done.
            mKeys = mKeys.ReadOnly();
            // The one-to-many wrapper is applied last, so it sits outside every key and row
            // version wrapper.
            if (mOneToManyFields.Any())
            {
                // The one-to-many factory gets each current factory as its inner one and then
                // serves all four roles.
                var oneToMany = new OneToManyFactory(dmoClass, mInserterFactory, mUpdaterFactory, mDeleterFactory, mDeleterByIDFactory);
                mInserterFactory = oneToMany;
                mUpdaterFactory = oneToMany;
                mDeleterFactory = oneToMany;
                mDeleterByIDFactory = oneToMany;
            }

            // Runs last, so any trigger wrapper added later sits outside the one-to-many wrapper.
            // The trigger lists are null until this line.
            InitTriggers();
        }

        readonly ITypeDesc mDmoClass;
        readonly IStringKeyedCollection<IDmoFieldInfo> mFields;
        readonly IList<IDmoFieldInfo> mKeys;
        readonly IDmoSqlCreator mSqlCreator;
        readonly string mMappedDBObject;
        readonly IEnumerable<OneToManyFieldInfo> mOneToManyFields;

        /// <summary>
        /// Managed thread id of the first WatchChanges call; 0 means no call yet.
        /// </summary>
        static int LastThread;

        readonly static ConcurrentDictionary<ITypeDesc, DmoInfo> mDmoInfoCache = new ConcurrentDictionary<ITypeDesc, DmoInfo>();
        /// <summary>
        /// These are plain dictionaries, not thread-safe ones; WatchChanges asserts that all
        /// registration happens on one thread. Keys are DmoInfo instances compared by reference, so
        /// after Reset a fresh DmoInfo for the same type starts with no watches.
        /// </summary>
        readonly static Dictionary<DmoInfo, List<IWatch>> mInsertWatches = new Dictionary<DmoInfo, List<IWatch>>();
        readonly static Dictionary<DmoInfo, List<IWatch>> mUpdateWatches = new Dictionary<DmoInfo, List<IWatch>>();
        readonly static Dictionary<DmoInfo, List<IWatch>> mDeleteWatches = new Dictionary<DmoInfo, List<IWatch>>();
        readonly static Dictionary<DmoInfo, List<IWatch>> mLostSyncWatches = new Dictionary<DmoInfo, List<IWatch>>();

        /// <summary>
        /// 用于Dmo对象内存缓存双机同步失败
        /// </summary>
        static readonly IDictionary<string, IWatch> mReSyncWatches = new Dictionary<string, IWatch>();

        /// <summary>
        /// DmoInfo instances still held by callers keep the factory wrappers that were added for
        /// their old watches.
        /// </summary>
        static void Reset()
        {
            mInsertWatches.Clear();
            mUpdateWatches.Clear();
            mDeleteWatches.Clear();
            mLostSyncWatches.Clear();
            mDmoInfoCache.Clear();
            mReSyncWatches.Clear();
        }

        internal void RaiseNotification(NotificationRec rec)
        {
            // Each operation type has its own watch dictionary. An unknown value is reported
            // through PCheck and then rejected with ArgumentOutOfRangeException.
            switch (rec.OpType)
            {
                case OpTypes.Insert:
                    DoRaiseNotification(rec, mInsertWatches);
                    break;
                case OpTypes.Update:
                    DoRaiseNotification(rec, mUpdateWatches);
                    break;
                case OpTypes.Delete:
                    DoRaiseNotification(rec, mDeleteWatches);
                    break;
                case OpTypes.LostSync:
                    DoRaiseNotification(rec, mLostSyncWatches);
                    break;
                default:
                    PCheck.UnknownEnumValue(rec.OpType);
                    throw new ArgumentOutOfRangeException();
            }
        }

        void DoRaiseNotification(NotificationRec rec, Dictionary<DmoInfo, List<IWatch>> watches)
        {
            // A notice for a class with no watch for this operation is skipped.
            var watchs = watches.Get(this) ?? new List<IWatch>();
            // Watches run in registration order; an exception from one stops the ones after it.
            foreach (var watch in watchs)
            {
                watch.OnChange(rec);
            }
        }

        /// <summary>
        /// 监控Dmo的修改
        /// </summary>
        public void WatchChanges(OpTypes opTypes, IWatch watch)
        {
            // Notification factories are swapped in without locks, so registration must stay on
            // the thread that first called this.
            if (LastThread == 0)
            {
                // first time
                LastThread = Thread.CurrentThread.ManagedThreadId;
            }
            else
            {
                // all other time
                Contract.Assert(LastThread == Thread.CurrentThread.ManagedThreadId,
                                "All init dmo watch change code must be in same thread");
            }

            // opTypes is a flag set, and each call checks one bit. A single call can therefore
            // register the same watch for several operations.
            DoAddWatch(opTypes, watch, OpTypes.Insert, mInsertWatches,
                       () => mInserterFactory = new NotificationInsertFactory(mInserterFactory));
            DoAddWatch(opTypes, watch, OpTypes.Update, mUpdateWatches,
                       () => mUpdaterFactory = new NotificationUpdateFactory(mUpdaterFactory));
            DoAddWatch(opTypes, watch, OpTypes.Delete, mDeleteWatches,
                       () => mDeleterFactory = new NotificationDeleteFactory(mDeleterFactory));
            // LostSync has no task factory to wrap, so only the list is kept.
            DoAddWatch(opTypes, watch, OpTypes.LostSync, mLostSyncWatches, Functional.DoNothing);
        }

        void DoAddWatch(OpTypes opTypes, IWatch watch, OpTypes opType, Dictionary<DmoInfo, List<IWatch>> watches, Action onCreate)
        {
            // Example: Insert | Delete passes the bit test here for Insert and Delete only.
            if ((opTypes & opType) != 0)
            {
                var ws = watches.Get(this);
                // onCreate runs only when the list is created. Two Insert watches on one type
                // therefore add a single NotificationInsertFactory.
                if (ws == null)
                {
                    ws = new List<IWatch>();
                    watches.Add(this, ws);
                    onCreate();
                }

                ws.Add(watch);
            }
        }

        /// <summary>
        /// 由于双机通讯失败进行ReSync处理的Watch
        /// </summary>
        /// <param name="key"> 监控的点，比如是EntityID </param>
        /// <param name="watch"> Watch对象 </param>
        public static void WatchReSync(string key, IWatch watch)
        {
            // Keys are shared across all Dmo types, and Dictionary.Add throws ArgumentException on
            // a repeated key.
            mReSyncWatches.Add(key, watch);
        }

        /// <summary>
        /// 处理因双机通讯失败后的Resync
        /// </summary>
        /// <param name="rec"></param>
        internal static void RaiseReSync(NotificationRec rec)
        {
            // For a resync record, DmoObject holds the string key given to WatchReSync rather than
            // an entity.
            var watch = mReSyncWatches.Get((string)rec.DmoObject);
            if (watch == null)
            {
                // A missing watch is only logged, so the resync notice is dropped without an
                // exception.
                DmoNotification.mLogger.Warning("no resync watch for " + rec.DmoObject);
            }
            else
            {
                watch.OnChange(rec);
            }
        }
        #endregion
    }
}
