/*
 * Two parameterless static methods that return the constants true and false.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Metaclass with class members
    /// </summary>
    internal static class BoolMethods
    {
        public static bool True()
        {
            return true;
        }

        public static bool False()
        {
            return false;
        }
    }
}
