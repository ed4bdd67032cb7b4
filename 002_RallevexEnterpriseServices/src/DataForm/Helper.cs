/*
 * Treats null and the empty string as null values; any other value, including a whitespace-only
 * string, is not null.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm
{
    internal static class Helper
    {
        public static bool IsNull(object value)
        {
            if (value == null)
            {
                return true;
            }

            string str = value as string;
            if (str != null && str.Length == 0)
            {
                return true;
            }
            return false;
        }
    }
}
