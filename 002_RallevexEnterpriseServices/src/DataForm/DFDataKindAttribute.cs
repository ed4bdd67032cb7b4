namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils.TypeDescs;
    using System;

    /// <summary>
    /// The logical kind of a field, such as char, date, datetime, text or number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DFDataKindAttribute : DFDataKindAttributeBase
    {
        private readonly string mDataKind;

        public DFDataKindAttribute(string dataKind)
        {
            mDataKind = dataKind;
        }

        public override string DataKind
        {
            get { return mDataKind; }
        }

        /// <summary>
        /// An empty string when the property has no data kind.
        /// </summary>
        internal static string Get(IPropertyDesc prop)
        {
            DFDataKindAttributeBase attr = prop.GetAttribute<DFDataKindAttributeBase>();
            return attr == null || attr.DataKind == null ? string.Empty : attr.DataKind;
        }
    }
}
