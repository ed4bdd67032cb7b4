/*
 * Throws InvalidOperationException with the given message when the condition is false; NotNull
 * goes through True, so both checks fail the same way in every build.
 */
using System;

namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// Runtime checks, as in Rallevex.Utils.RCheck: always on.
    /// </summary>
    internal static class RCheck
    {
        public static void True(bool expr, string message)
        {
            if (!expr)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void NotNull(object expr, string message)
        {
            True(expr != null, message);
        }
    }
}
