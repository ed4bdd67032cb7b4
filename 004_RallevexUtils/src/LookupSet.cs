/*
 * A value type that packs a 16-bit type id and up to 48 member flags into one 64-bit integer: type
 * id in bits 48-63, members 33-48 in bits 32-47 and members 1-32 in bits 0-31. Member names for
 * each type id come from the ILookupSettings passed to Init and are loaded once into a cache as an
 * array where slot i-1 names member i. ToString lists the names of the set members, and GetItems
 * lists a type's configured members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Rallevex.Utils
{
    /// <summary>
    /// 一个集合，使用可查表的常量。<br/>
    /// 也可以理解成 enum 的多选，但是使用更简洁，扩充性更好。<br/>
    /// 例如：文件类型：(doc/excel/ppt/pdf/html/image/web/video)，可同时使用几种。<br/>
    /// 最多支持 48 种，如果需求超过 48 种，则需要增加 BitsHigh 的长度。<br/>
    /// </summary>
    [Serializable]
    public struct LookupSet
    {
        private const ulong MaskHigh = 0x0000_FFFF_0000_0000;

        private const ulong MaskLow = 0x0000_0000_FFFF_FFFF;

        private const ulong MaskType = 0xFFFF_0000_0000_0000;

        /// <summary>
        /// 空的 TypeID
        /// </summary>
        public const ushort EmptyTypeID = 0;

        public static readonly LookupSet Empty;

        private readonly ushort mTypeID;

        private readonly ushort mBitsHigh;

        private readonly uint mBitsLow;

        /// <summary>
        /// 构造 LookupSet 
        /// </summary>
        /// <param name="typeid">集合类型的 TypeID</param>
        /// <param name="bits">集合的内容，集合的 Index 从 1 开始，0 Index 代表不予取</param>
        public LookupSet(ushort typeid, long bits)
        {
            mTypeID = typeid;
            // Bits 48-63 of bits are ignored, since the type comes only from typeid; bits
            // 0x1_0000_0005 give BitsHigh 1 and BitsLow 5, that is members 1, 3 and 33.
            mBitsHigh = (ushort)((bits & 0x0000_FFFF_0000_0000) >> 32);
            mBitsLow = (uint)bits;
        }

        /// <summary>
        /// 集合类型的 TypeID
        /// </summary>
        public ushort TypeID { get { return mTypeID; } }

        public ushort BitsHigh { get { return mBitsHigh; } }
        
        public uint BitsLow { get { return mBitsLow; } }

        /// <summary>
        /// 转换成 64bit 的整数
        /// </summary>
        public long ToInt64()
        {
            // Inverse of FromInt64: type 7 with BitsHigh 1 and BitsLow 5 gives
            // 0x0007_0001_0000_0005.
            return (((long)mTypeID) << 48) | (((long)mBitsHigh) << 32) | mBitsLow;
        }

        private LookupSet(ushort typeid, ushort bitshigh, uint bitslow)
        {
            mTypeID = typeid;
            mBitsHigh = bitshigh;
            mBitsLow = bitslow;
        }

        public static LookupSet FromInt64(long val)
        {
            var ival = (ulong)val;
            return new LookupSet(
                (ushort)((ival & MaskType) >> 48),
                (ushort)((ival & MaskHigh) >> 32),
                (uint)ival
                );
        }

        /// <summary>
        /// 可读的 string
        /// </summary>
        public override string ToString()
        {
            if (mTypeID == 0)
                return string.Empty;

            var names = mCache[mTypeID];
            // Without configured names the raw form is printed, so type 7 with the bits above
            // gives "7 0001 00000005".
            if (names == null)
                return mTypeID + " " + mBitsHigh.ToString("X4") + " " + mBitsLow.ToString("X8");

            var sb = new StringBuilder();
            var mask = 1U;
            // Bit k of BitsLow (mask 1 << k) is member k+1, and bit k of BitsHigh is member k+33.
            for (var i = 1; i <= 32; ++i, mask <<= 1)
            {
                if ((BitsLow & mask) == 0)
                    continue;

                AppendName(names, sb, i);
                sb.Append(", ");
            }

            mask = 1U;
            for (var i = 33; i <= 48; ++i, mask <<= 1)
            {
                if ((BitsHigh & mask) == 0)
                    continue;

                AppendName(names, sb, i);
                sb.Append(", ");
            }

            if (sb.Length != 0)
            {
                // Drops the ", " left after the last name, so members 1 and 3 named A and C give
                // "A, C".
                sb.Remove(sb.Length - 2, 2);
            }

            return sb.ToString();
        }

        private static void AppendName(string[] arr, StringBuilder sb, int i)
        {
            // Members past the end of the name array, or with a null name, print as their number.
            if (i <= arr.Length)
            {
                sb.Append(arr[i - 1] ?? i.ToString());
            }
            else
            {
                sb.Append(i.ToString());
            }
        }

        public override int GetHashCode()
        {
            // Uses only the low 32 flags, so sets that differ only in type id or in members 33-48
            // share a hash.
            return (int)BitsLow;
        }

        /// <summary>
        /// Registered with ResetUtil by Init; restores empty settings and drops cached name arrays
        /// so later lookups load them again.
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

        private static ILookupSettings Settings
        { get { return mSettings; } }

        private static ILookupSettings mSettings = new EmptyLookupSettings();

        private static readonly Collections.IOnLoadObjectCache<ushort, string[]> mCache =
            new Collections.OnLoadObjectCache<ushort, string[]>(
                delegate(ushort x)
                {
                    var pairs = Settings.GetPairs(x);
                    // Returns null rather than an empty array for a type with no pairs; ToString
                    // and GetItems treat null as having no names.
                    if (pairs == null || pairs.Count == 0)
                        return null;

                    // The array length is the highest configured index; an index outside 1 to 48
                    // throws RallevexLibException with the type id, index and name.
                    var arr = new string[pairs.Max(item => (ushort)item.Index)];
                    foreach (var pair in pairs)
                    {
                        if (pair.Index <= 0 || pair.Index > 48)
                        {
                            throw new RallevexLibException(
                                "[LookupSet] TypeID为{0}的配置错误，Index({1}/{2})超出了范围", x, pair.Index, pair.Name);
                        }

                        arr[pair.Index - 1] = pair.Name;
                    }

                    return arr;
                }
            );

        public static IEnumerable<LookupPair> GetItems(ushort typeid)
        {
            var arr = mCache[typeid];
            if (arr == null)
                return Enumerable.Empty<LookupPair>();

            // Yields only named slots, turning array slot i back into member index i + 1.
            return Enumerable.Range(0, arr.Length)
                .Where(i => arr[i] != null)
                .Select(
                    i => new LookupPair
                    {
                        Index = (ushort)(i + 1),
                        Name = arr[i],
                    }
                );
        }
    }
}
