/*
 * Base for hashtable configuration references. A non-null default is marked read-only at
 * construction, and the parameterless form uses Object<THash>.Instance as its default.
 */
using System;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    public abstract class HashtableConfigRefBase<T, THash>: ConfigRefBase<THash> where THash : HashtableBase<T>, new()
    {
        protected HashtableConfigRefBase() : this(null, Object<THash>.Instance) { }

        protected HashtableConfigRefBase(string name, THash defaultValue) : base(name, defaultValue)
        {
            if (defaultValue != null) defaultValue.MarkReadonly();
        }
    }
}
