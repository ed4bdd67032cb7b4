using System;

namespace Rallevex.Utils.Collections
{
    /// <summary>
    /// One value per member of an enum, stored in an array indexed by the member's value.
    /// </summary>
    public class EnumIndexList<TEnum, TValue> where TEnum : struct
    {
        private readonly TValue[] mItems = new TValue[GetLength()];

        private static int GetLength()
        {
            int max = -1;
            foreach (object value in Enum.GetValues(typeof(TEnum)))
            {
                max = Math.Max(max, Convert.ToInt32(value));
            }
            return max + 1;
        }

        public TValue this[TEnum key]
        {
            get { return mItems[Convert.ToInt32(key)]; }
            set { mItems[Convert.ToInt32(key)] = value; }
        }
    }
}
