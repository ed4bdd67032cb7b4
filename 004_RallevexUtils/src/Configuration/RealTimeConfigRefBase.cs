/*
 * Config references that read their value live from the configuration center and can notify
 * subscribers when it changes. RealTimeConfigRefBase keeps the last seen value and subscribes to
 * ConfigurationCenter.Default.Changed only while it has handlers. On each center change it
 * compares the old and new values with a per-type comparer and raises Changed(old, new) only when
 * they differ. Subclasses fix the comparer: == for bool, reference identity for hashtables,
 * element-wise equality for lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rallevex.Utils.Configuration
{
    public abstract class RealTimeConfigRefBase<T> : ConfigRefBase<T>, IDisposable
    {
        private readonly Func<T, T, bool> mComparer;
        private Action<T, T> mChanged;

        protected RealTimeConfigRefBase(string name, T defaultValue, Func<T, T, bool> comparer) : base(name, defaultValue)
        {
            mComparer = comparer;
        }

        public void Dispose()
        {
            ConfigurationCenter.Default.Changed -= OnCenterChanged;
        }

        public override T Value
        {
            get
            {
                // Every read also overwrites mLastValue, so the next center notification compares
                // against whichever came last, the most recent read or the most recent
                // notification.
                return mLastValue = GetFromCenter();
            }
        }

        private void OnCenterChanged()
        {
            var current = GetFromCenter();
            var last = mLastValue;
            mLastValue = current;
            // Handlers run through ESafeCall, and nothing fires when the comparer reports the two
            // values equal.
            if (!mComparer(last, current))
            {
                mChanged.ESafeCall(last, current);
            }
        }

        public event Action<T, T> Changed
        {
            add
            {
                // The center subscription is made when the first handler is added and dropped when
                // the last is removed, so an instance without handlers holds no subscription;
                // Dispose removes it unconditionally.
                if (mChanged == null)
                {
                    ConfigurationCenter.Default.Changed += OnCenterChanged;
                }
                mChanged += value;
            }
            remove
            {
                mChanged -= value;
                if (mChanged == null)
                {
                    ConfigurationCenter.Default.Changed -= OnCenterChanged;
                }
            }
        }

        /// <summary>
        /// 支持直接赋给目标类型。如果不愿意使用属性，可以使用这个转换
        /// </summary>
        public static implicit operator T(RealTimeConfigRefBase<T> self)
        {
            return self.Value;
        }
        
    }

    [ConfigurationItemRef(ItemDataType.Bool)]
    public class RealTimeBoolConfigRef : RealTimeConfigRefBase<bool>
    {
        public RealTimeBoolConfigRef(bool defaultValue) : this(null, defaultValue) { }
        internal RealTimeBoolConfigRef(string name, bool defaultValue)
                : base(name, defaultValue, (x, y) => x == y)
        {
        }
    }

    public abstract class RealTimeHashtableConfigRefBase<T, THash> : RealTimeConfigRefBase<THash>
        where THash : HashtableBase<T>, new()
    {
        protected RealTimeHashtableConfigRefBase() : this(null, Object<THash>.Instance) { }
        protected RealTimeHashtableConfigRefBase(string name, THash defaultValue)
            : base(name, defaultValue, SafeCompare)
        {
            if (defaultValue != null)
            {
                // The default hashtable is marked read-only before the base stores it as the
                // default.
                defaultValue.MarkReadonly();
            }
        }

        /// <summary>
        /// Compares by reference only, so a new hashtable with the same contents still counts as a
        /// change.
        /// </summary>
        private static bool SafeCompare(THash x, THash y)
        {
            if (x == null)
            {
                return y == null;
            } else
            {
                return object.ReferenceEquals(x, y);
            }
        }
    }

    [ConfigurationItemRef(ItemDataType.BoolHashtable)]
    public class RealTimeBoolHashtableConfigRef : RealTimeHashtableConfigRefBase<bool, BoolHashtable>
    {
        public RealTimeBoolHashtableConfigRef()
            : base() { }

        public RealTimeBoolHashtableConfigRef(BoolHashtable defaultValue) : this(null, defaultValue) { }
        internal RealTimeBoolHashtableConfigRef(string name, BoolHashtable defaultValue)
            : base(name, defaultValue)
        {
        }
    }

    public class RealTimeListConfigRefBase<T> : RealTimeConfigRefBase<IEnumerable<T>>
    {
        protected RealTimeListConfigRefBase() : this(null, Collections.EnumerableUtil.Null<T>()) { }
        protected RealTimeListConfigRefBase(string name, IEnumerable<T> defaultValue)
            : base(name, defaultValue, SafeEqual)
        {
        }

        /// <summary>
        /// Element-wise comparison: [true, false] against a new [true, false] counts as equal and
        /// fires nothing, while null against an empty sequence counts as unequal.
        /// </summary>
        private static bool SafeEqual(IEnumerable<T> x, IEnumerable<T> y)
        {
            if (x == null)
            {
                return y == null;
            } else
            {
                return y != null && x.SequenceEqual(y);
            }
        }
    }

    [ConfigurationItemRef(ItemDataType.BoolList)]
    public class RealTimeBoolListConfigRef : RealTimeListConfigRefBase<bool>
    {
        public RealTimeBoolListConfigRef() : base() { }

        public RealTimeBoolListConfigRef(IEnumerable<bool> defaultValue) : this(null, defaultValue) { }
        internal RealTimeBoolListConfigRef(string name, IEnumerable<bool> defaultValue)
            : base(name, defaultValue)
        {
        }
    }
}
