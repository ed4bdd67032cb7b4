using System;
using System.Diagnostics;

namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// Parameter checks, as in Rallevex.Utils.PCheck (which the client does not reference): DEBUG
    /// builds only, so the calls vanish elsewhere.
    /// </summary>
    internal static class PCheck
    {
        [Conditional("DEBUG")]
        public static void Assert(bool expr)
        {
            Assert(expr, "Expected true, got false");
        }

        [Conditional("DEBUG")]
        public static void Assert(bool expr, string format, params object[] args)
        {
            if (!expr)
            {
                Fail(format, args);
            }
        }

        [Conditional("DEBUG")]
        public static void IsNotNull(object obj, string msg)
        {
            if (obj == null)
            {
                Fail(msg);
            }
        }

        [Conditional("DEBUG")]
        public static void Fail(string format, params object[] args)
        {
            throw new InvalidOperationException(args.Length == 0 ? format : string.Format(format, args));
        }
    }
}
