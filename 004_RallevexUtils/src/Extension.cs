using System;

namespace Rallevex.Utils
{
    public static class Extension
    {
        /// <summary>
        /// Disposes the object when it is not null.
        /// </summary>
        public static void EDispose(this IDisposable obj)
        {
            if (obj != null)
            {
                obj.Dispose();
            }
        }

        /// <summary>
        /// Calls the delegate when it is not null.
        /// </summary>
        public static void ESafeCall(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void ESafeCall<T>(this Action<T> action, T arg)
        {
            if (action != null)
            {
                action(arg);
            }
        }

        public static void ESafeCall<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (action != null)
            {
                action(arg1, arg2);
            }
        }
    }
}
