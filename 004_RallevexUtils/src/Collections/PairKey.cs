/*
 * Pairs two values into an immutable key that compares equal component by component. It implements
 * IEquatable, so dictionaries and sets can compare keys without boxing.
 */
using System;

namespace Rallevex.Utils.Collections
{
    public struct PairKey<TFirst, TSecond> : IEquatable<PairKey<TFirst, TSecond>>
    {
        private readonly TFirst mFirst;
        private readonly TSecond mSecond;

        public PairKey(TFirst first, TSecond second)
        {
            mFirst = first;
            mSecond = second;
        }

        public TFirst First
        {
            get { return mFirst; }
        }

        public TSecond Second
        {
            get { return mSecond; }
        }

        public override int GetHashCode()
        {
            // The two hashes are added, so pairs whose components have equal hashes in swapped
            // order, such as (1, 2) and (2, 1) with int parts, collide. Reference-type components
            // must be non-null, since they are dereferenced directly.
            return First.GetHashCode() + Second.GetHashCode();
        }


        public override bool Equals(object obj)
        {
            // A boxed PairKey with the same type arguments is unboxed and compared field by field.
            // Any other object gives false.
            return obj is PairKey<TFirst, TSecond> && Equals((PairKey<TFirst, TSecond>)obj);
        }

        public bool Equals(PairKey<TFirst, TSecond> other)
        {
            return First.Equals(other.First) && Second.Equals(other.Second);
        }

    }
}
