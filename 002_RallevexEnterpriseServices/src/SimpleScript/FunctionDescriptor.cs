/*
 * Immutable pair of two strings, Sign and Desc, set once through the internal constructor and
 * exposed read-only.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    public class FunctionDescriptor
    {
        private readonly string mSign;
        private readonly string mDesc;

        internal FunctionDescriptor(string sign, string desc)
        {
            mSign = sign;
            mDesc = desc;
        }

        public string Sign
        {
            get { return mSign; }
        }

        public string Desc
        {
            get { return mDesc; }
        }
    }
}
