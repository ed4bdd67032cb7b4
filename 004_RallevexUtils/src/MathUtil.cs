/*
 * Holds a shared Random that SetSeed replaces, plus a factorial helper. The rounding overloads
 * round halves away from zero by flooring the magnitude plus 0.5 and then putting the sign back.
 */
using System;
using System.Diagnostics;

namespace Rallevex.Utils
{
	public static class MathUtil
	{
		public static Random Random { get { return mRandom; } }
		public static void SetSeed(int seed)
		{
			// Replacing the instance makes later draws through Random repeat for a given seed.
			mRandom = new Random(seed);
		}
		private static Random mRandom = new Random();

		public static double Round(double value)
		{
            int sign = Math.Sign(value);
            // Example: -2.5 has sign -1 and floor(3.0) = 3, giving -3. Likewise 2.4 gives
            // floor(2.9) = 2.
            double roundedVal = Math.Floor(Math.Abs(value) + 0.5);
            return sign * roundedVal;
		}
                
		public static double Round(double value, int digits)
		{
            Debug.Assert(digits >= 0);
            int sign = Math.Sign(value);
            double pow = Math.Pow(10, digits);
            // Scaling by 10^digits makes the half-up step act on the last digit that is kept.
            double roundedVal = Math.Floor(Math.Abs(value) * pow + 0.5);
            return sign * roundedVal / pow;
		}

        public static decimal Round(decimal value)
        {
            int sign = Math.Sign(value);
            decimal roundedVal = Math.Floor(Math.Abs(value) + 0.5M);
            return sign * roundedVal;
        }

        public static decimal Round(decimal value, int digits)
        {
            Debug.Assert(digits >= 0);

            int sign = Math.Sign(value);
            decimal pow = (decimal)Math.Pow(10, digits);
            // Example: 1.245M with 2 digits scales to 124.5, floors 125.0 to 125, and divides back
            // to 1.25.
            decimal roundedVal = Math.Floor(Math.Abs(value) * pow + 0.5M);
            return sign * roundedVal / pow;
        }

        public static int N(byte x)
        {
            int result = 1;
            // Multiplies 1 through x, so x = 0 gives 1 and x = 5 gives 120. Above 12 the product
            // no longer fits in an int.
            for (short i = 1; i <= x; i++) result *= i;
            return result;
        }
	}
}
