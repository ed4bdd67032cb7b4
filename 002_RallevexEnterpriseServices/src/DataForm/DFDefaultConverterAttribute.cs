namespace Rallevex.EnterpriseServices.DataForm
{
    /// <summary>
    /// Converts input with the trimming default convertor; used when a property names no other.
    /// </summary>
    public sealed class DFDefaultConverterAttribute : DFConvertorFactoryAttribute
    {
        public static readonly DFDefaultConverterAttribute Default = new DFDefaultConverterAttribute();

        protected internal override IDFConvertor Create()
        {
            return DefaultConvertor.Default;
        }
    }
}
