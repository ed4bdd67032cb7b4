/*
 * Typed reference to one named item in ConfigurationCenter.Default. The name is given at
 * construction or later through IConfigurationItemRef.Init. At that moment the item's value is
 * read and cached, or the default when the value is null. Value and the implicit conversion both
 * return that cached copy. BoolConfigRef is the bool form.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    /// <summary>
    /// 与<see cref="Config"/>的一项配置绑定的引用
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public abstract class ConfigRefBase<T> : IConfigurationItemRef
    {
        private readonly T mDefaultValue;
        internal T mLastValue;
        private string mName;

        protected ConfigRefBase(string name, T defaultValue)
        {
            mDefaultValue = defaultValue;
           
            // A null name defers binding, and Value fails its check until Init is called once.
            if (name != null) Init(name);
        }

        private void Init(string configName)
        {
            PCheck.Assert(configName != null);
            PCheck.IsNull(mName);
            mName = configName;

            mLastValue = GetFromCenter();
        }

        void IConfigurationItemRef.Init(string configName)
        {
            Init(configName);
        }

        public string Name
        {
            get { return mName; }
        }

        public virtual T Value
        {
            get
            {
                PCheck.IsNotNull(Name, "Not Inited?");

                return mLastValue;
            }
        }

        protected T GetFromCenter()
        {
            var val = ConfigurationCenter.Default[Name].Value;
            // Non-null values are cast to T, so an item holding another type throws
            // InvalidCastException here.
            if (val == null) return mDefaultValue;
            return (T) val;
        }

        /// <summary>
        /// Converts a <see cref="ConfigRefBase{T}"/> into its underlring <typeparamref name="T"/>.
        /// </summary>
        public static implicit operator T(ConfigRefBase<T> self)
        {
            return self.Value;
        }
    }

    [Serializable]
    [ConfigurationItemRef(ItemDataType.Bool)]
    public class BoolConfigRef : ConfigRefBase<bool>
    {
        public BoolConfigRef(bool defaultValue) : this(null, defaultValue) { }

        internal BoolConfigRef(string name, bool defaultValue) : base(name, defaultValue) { }
    }
}
