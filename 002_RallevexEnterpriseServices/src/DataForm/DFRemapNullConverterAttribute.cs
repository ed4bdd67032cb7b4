/*
 * Property attribute selecting a converter that substitutes NullValue for null results.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    public sealed class DFRemapNullConverterAttribute : DFConvertorFactoryAttribute
    {
        private object mNullValue;

        public DFRemapNullConverterAttribute(object nullValue)
        {
            NullValue = nullValue;
        }

        public object NullValue
        {

            get { return mNullValue; }
            set { mNullValue = value; }
        }

        /// <summary>
        /// NullValue is read at call time, so a value set after construction applies to converters
        /// created later.
        /// </summary>
        protected internal override IDFConvertor Create()
        {
            return new RemapNullConverter(NullValue);
        }
    }
}
