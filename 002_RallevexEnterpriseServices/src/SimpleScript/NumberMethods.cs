/*
 * Rand returns, as a decimal, the double produced by MathUtil.Random.NextDouble.
 */
using System;

using Rallevex.Utils;


namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Metaclass with class members
    /// </summary>
    internal static class NumberMethods
    {
        public static decimal Rand()
        {
            return (decimal)MathUtil.Random.NextDouble();
        }
    }
}
