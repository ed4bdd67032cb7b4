/*
 * Lets a literal element take its value from the query parameters: when the element has a
 * paramName found in the context, that value is used instead of the value attribute.
 */
using Rallevex.EnterpriseServices.Util;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    sealed class DQValueReader : XmlValueReader
    {
        public DQValueReader(ParseContext context)
            : base(context.Reader)
        {
            mContext = context;
        }

        protected override bool  ValuePreHandle<T>(System.Func<string, T> func, out object pValue)
        {
            string paramName = mContext.Reader.GetAttribute("paramName");
            if (paramName != null && mContext.Parameters.TryGetValue(paramName, out pValue))
            {
                // A string parameter goes through the element's converter, so an Int32 element
                // with paramName="n" and n = "42" gives the int 42. Any other object, including
                // null, is used as it is.
                string v = pValue as string;
                if (v != null)
                    pValue = func(v);
                return true;
            }
            else
            {
                pValue = null;
                return false;
            }
        }

        private readonly ParseContext mContext;
    }
}
