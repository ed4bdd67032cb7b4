namespace Rallevex.EnterpriseServices.DataForm
{
    /// <summary>
    /// Shows values through string.Format with the given format, e.g. "{0:0.00}".
    /// </summary>
    public sealed class DFFormatStringDisplayFormatterAttribute : DFFormatterFactoryAttribute
    {
        private readonly string mFormat;

        public DFFormatStringDisplayFormatterAttribute(string format)
        {
            mFormat = format;
        }

        protected internal override IDFDisplayFormater Create()
        {
            return new FormatStringDisplayFormater(mFormat);
        }
    }
}
