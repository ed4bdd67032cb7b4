/*
 * Stores eight boolean flags in one byte, with index 0 as the lowest bit.
 */
namespace Rallevex.Utils.Collections
{
    public struct BitVector8
    {
        /// <summary>
        /// The default struct value has every flag cleared.
        /// </summary>
        public BitVector8(byte bits)
        {
            mBits = bits;
        }

        public bool this[int index]
        {
            get { return (mBits & (1 << index)) != 0; }

            set
            {
                if (value)
                {
                    Set(index);
                }
                else
                {
                    Reset(index);
                }
            }
        }
        public void Set(int index)
        {
            mBits |= (byte) (1 << index);
        }

        public void Reset(int index)
        {
            // The complement clears only the given bit; for example, 0b0110 after Reset(1) becomes
            // 0b0100.
            mBits &= (byte) ~(1 << index);
        }

        public byte Value
        {
            get { return mBits; }
        }

        /// <summary>
        /// Two vectors are equal exactly when their bytes match, which is consistent with
        /// GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BitVector8)
                return mBits == ((BitVector8)obj).mBits;
            return false;
        }
        public override int GetHashCode()
        {
            return mBits.GetHashCode();
        }
        byte mBits;
    }
}
