namespace Rallevex.EnterpriseServices.DataForm
{
    /// <summary>
    /// Shows values with the default formatter; used when a property names no other.
    /// </summary>
    public sealed class DFDefaultDisplayFormatterAttribute : DFFormatterFactoryAttribute
    {
        public static readonly DFDefaultDisplayFormatterAttribute Default = new DFDefaultDisplayFormatterAttribute();

        protected internal override IDFDisplayFormater Create()
        {
            return DefaultDisplayFormater.Default;
        }
    }
}
