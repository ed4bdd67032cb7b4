/*
 * Pairs a 16-bit index with a name, checking the name for a slash or emptiness each time it is
 * assigned.
 */
using System;

namespace Rallevex.Utils
{
    /// <summary>
    /// 索引和值的"对"，主要配合lookup枚举来使用
    /// </summary>
    public sealed class LookupPair
    {
        /// <summary>
        /// Stays null until Name is first set.
        /// </summary>
        string mName;
        /// <summary>
        /// Accepts any value from 0 to 65535 without checks.
        /// </summary>
        private UInt16 mIndex;

        /// <summary>
        /// 索引
        /// 主要为了与数据库的主键ID相对应，或者在数据库中存储该索引从而排序
        /// </summary>
        public UInt16 Index { get => mIndex; set => mIndex = value; }

        /// <summary>
        /// 值
        /// 如果该值包含'/'符号或为空，则抛出格式异常
        /// </summary>
        public String Name
        {
            get
            {
                return this.mName;
            }
            set
            {
                if (value.IndexOf('/') != -1)
                    throw new FormatException(string.Format("[LookupValue] LookPair '{0}' 中不能有'/'", value));
                // An empty string passes the slash test, since IndexOf returns -1, so emptiness is
                // caught here instead.
                if (value.Length == 0)
                    throw new FormatException("[LookupValue] LogicPair 不能为空");

                this.mName = value;
            }
        }
    }
}
