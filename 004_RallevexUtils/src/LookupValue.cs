/*
 * A value type naming one member of a lookup type by a 16-bit type id and a 16-bit index, packed
 * as type id in the high half and index in the low half of an int. Names come from the
 * ILookupSettings passed to Init and are cached per type id in an array indexed directly by member
 * index. ToString gives a display form, a round-trip form for storage or the packed number, and
 * equality compares both parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rallevex.Utils
{
    /// <summary>
    /// 使用常量表的一个可查表的常量。<br/>
    /// 它持有的 TypeID 和 Index 的类型都是 ushort。<br/>
    /// 可以理解成 .Net Framework 4.0 中标准的 enum 。<br/>
    /// 但是支持与 DB 的自动转换。<br/>
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(LookupValueConverter))]
    public struct LookupValue : IEquatable<LookupValue>
    {
        private readonly ushort mTypeID;

        public const ushort EmptyType = 0;

        /// <summary>
        /// 集合的内容，集合的 Index 从 1 开始，0 Index 代表不予取
        /// </summary>
        private readonly ushort mIndex;

        public static readonly LookupValue Empty;

        /// <summary>
        /// 构造 LookupValue 
        /// </summary>
        /// <param name="typeid">集合类型的 TypeID</param>
        /// <param name="index">集合的内容，集合的 Index 从 1 开始，0 Index 代表不予取</param>
        public LookupValue(ushort typeid, ushort index)
        {
            mTypeID = typeid;
            mIndex = index;
        }

        /// <summary>
        /// 集合类型的 TypeID
        /// </summary>
        public ushort TypeID {get { return mTypeID; }}

        public ushort Index { get { return mIndex; } }

        /// <summary>
        /// 转换成16+16=32 bit 整数
        /// </summary>
        public int ToInt32()
        {
            // Type 3 with index 2 gives (3 << 16) | 2 = 196610; a type id of 0x8000 or more makes
            // the result negative.
            return (mTypeID << 16) | mIndex;
        }

        public static LookupValue FromInt32(int val)
        {
            // Going through uint keeps the top type bit when val is negative, so
            // FromInt32(ToInt32()) returns the same value.
            var umask = (uint)val;
            var typeId = (umask & 0xFFFF0000) >> 16;
            var index = umask & 0x0000FFFF;
            return new LookupValue((ushort)typeId, (ushort)index);
        }

        /// <summary>
        /// 可读的 string，这是 ToString("") 的简写。
        /// </summary>
        public override string ToString()
        {
            return ToString("");
        }

        private bool Has2ndName()
        {
            var arr = mCache[TypeID];
            // Slots with no configured name are null and count as unnamed; indexes at or past the
            // array end are unnamed too.
            return arr != null && (Index < arr.Length) && (arr[Index] != null);
        }

        private string Get2ndName()
        {
            if (Has2ndName())
            {
                return mCache[TypeID][Index];
            }

            return Index.ToString();
        }

        /// <summary>
        /// 用指定格式的ToString方法。<br/>
        /// 格式: ""(v) - 非常简洁的版本，当 LookupValue 的 TypeID 为 0 是为String.Empty。用于显示。<br/>
        /// 格式: "r" - 非常适合 round-trip 的版本，用于存储。<br/>
        /// 格式: "v" - 只有Value的数字
        /// 其他格式 - 无效
        /// </summary>
        /// <param name="fmt"></param>
        /// <returns></returns>
        public string ToString(string fmt)
        {
            // The empty check runs first, so even an unknown format returns an empty string when
            // TypeID is 0.
            if (TypeID == EmptyType)
                return string.Empty;

            if (fmt.Length == 0)
                return ToDisplayString();

            if (fmt == "r")
                return ToRoundTripString();

            if (fmt == "v")
                return ToInt32().ToString();

            throw new FormatException();
        }

        /// <summary>
        /// Type 3 with index 2 named Open gives "3/Open"; without a name it gives "3/2".
        /// </summary>
        private string ToRoundTripString()
        {
            return TypeID + "/" + Get2ndName();
        }

        private string ToDisplayString()
        {
            // With a name only the name is shown, such as "Open"; otherwise the round-trip form
            // such as "3/2".
            if (Has2ndName())
            {
                return Get2ndName();
            }

            return ToRoundTripString();
        }
        
        /// <summary>
        /// Registered with ResetUtil by Init; restores empty settings and clears the cached names.
        /// </summary>
        private static void Reset()
        {
            mSettings = new EmptyLookupSettings();
            mCache.Clear();
            ILookupSettingsExtension.Reset();
        }

        public static void Init(ILookupSettings settings)
        {
            mSettings = settings;
            ResetUtil.Add(Reset);
        }

        public static ILookupSettings Settings
        { get { return mSettings; } }

        public override int GetHashCode()
        {
            // Sum of both parts, so (1, 2) and (2, 1) share a hash while Equals tells them apart.
            return TypeID + Index;
        }

        public override bool Equals(object obj)
        {
            // A boxed LookupValue unboxes through the nullable cast; any other object, or null,
            // gives false.
            var val = obj as LookupValue?;
            if (!val.HasValue)
                return false;

            return Equals(val.Value);
        }

        public bool Equals(LookupValue other)
        {
            return Index == other.Index
                && TypeID == other.TypeID;
        }

        public static bool operator ==(LookupValue a, LookupValue b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(LookupValue a, LookupValue b)
        {
            return !a.Equals(b);
        }

        private static ILookupSettings mSettings = new EmptyLookupSettings();

        private static readonly Collections.IOnLoadObjectCache<ushort, string[]> mCache =
            new Collections.OnLoadObjectCache<ushort, string[]>(
                delegate(ushort x)
                {
                    var pairs = Settings.GetPairs(x);
                    if (pairs == null || pairs.Count == 0)
                        return null;

                    // The length is the highest index plus one, and more than 100 unused slots
                    // throw: indexes 1, 2 and 150 give 151 - 3 = 148 > 100.
                    var arr = new string[pairs.Max(p => p.Index) + 1];
                    if (arr.Length - pairs.Count > 100)
                    {
                        throw new RallevexLibException("typeid为{0}的Lookup类型空隙太多", x);
                    }

                    foreach (var pair in pairs)
                    {
                        // A repeated index keeps the last name given for it.
                        arr[pair.Index] = pair.Name;
                    }

                    return arr;
                }
            );

        public static IEnumerable<LookupPair> GetItems(ushort typeid)
        {
            var arr = mCache[typeid];
            if (arr == null)
                return Enumerable.Empty<LookupPair>();

            // Unlike LookupSet, the array slot is the index itself.
            return Enumerable.Range(0, arr.Length)
                .Where(i => arr[i] != null)
                .Select(
                    i => new LookupPair
                    {
                        Index = (ushort)i,
                        Name = arr[i],
                    }
                );
        }
    }
}
