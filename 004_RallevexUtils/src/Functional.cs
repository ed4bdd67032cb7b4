namespace Rallevex.Utils
{
    /// <summary>
    /// Small functions to pass where a delegate is wanted.
    /// </summary>
    public static class Functional
    {
        /// <summary>
        /// The identity function.
        /// </summary>
        public static T Same<T>(T value)
        {
            return value;
        }

        public static void DoNothing()
        {
        }
    }
}
