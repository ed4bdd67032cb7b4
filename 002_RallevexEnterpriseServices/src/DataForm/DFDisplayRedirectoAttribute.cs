namespace Rallevex.EnterpriseServices.DataForm
{
    using System;
    using Rallevex.Utils.TypeDescs;

    /// <summary>
    /// Shows the display text of another field of the same class in place of this one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DFDisplayRedirectoAttribute : Attribute
    {
        private readonly string mDFFieldName;

        public DFDisplayRedirectoAttribute(string dfFieldName)
        {
            mDFFieldName = dfFieldName;
        }

        public string DFFieldName
        {
            get { return mDFFieldName; }
        }

        public static bool TryGet(IPropertyDesc prop, out DFDisplayRedirectoAttribute attr)
        {
            attr = prop.GetAttribute<DFDisplayRedirectoAttribute>();
            return attr != null;
        }
    }
}
