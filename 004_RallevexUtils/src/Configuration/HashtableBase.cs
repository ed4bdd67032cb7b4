/*
 * String-keyed dictionary base for configuration hashtables. It always works on its own
 * Dictionary, copying any given one, so later changes to the source do not show through.
 * MarkReadonly is one-way: after it, IsReadOnly is true and OnChange throws
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Configuration
{
    /// <summary>
    /// 配置术语 hashtable 的字典基类，支持只读
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public abstract class HashtableBase<T> : DictionaryBase<string, T>
    {
        private bool mIsReadOnly;

        protected HashtableBase() : base(new Dictionary<string, T>()) { }

        protected HashtableBase(IDictionary<string, T> dict) : base(new Dictionary<string, T>(dict)) { }

        public sealed override bool IsReadOnly
        {
            get { return mIsReadOnly; }
        }

        /// <summary>
        /// 指示此hashtable变成只读
        /// </summary>
        public void MarkReadonly()
        {
            mIsReadOnly = true;
        }

        protected sealed override void OnChange()
        {
            if (IsReadOnly) throw new InvalidOperationException("[Configuration] 不允许修改只读的Hashtable");
        }
    }
}
