namespace Rallevex.Utils
{
    public static class Freezable
    {
        /// <summary>
        /// Freezes the value where it can be frozen and returns it. No type this library hands
        /// here (attributes) can be frozen, so the value comes back as it is.
        /// </summary>
        public static T TryFreeze<T>(T value)
        {
            return value;
        }
    }
}
