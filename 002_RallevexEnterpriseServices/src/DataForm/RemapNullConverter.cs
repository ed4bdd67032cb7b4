/*
 * Wraps the trim-enabled default converter and swaps a null result for a fixed value given at
 * construction.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils.TypeDescs;
    using System;

    internal sealed class RemapNullConverter : IDFConvertor
    {
        private readonly object mNullValue;
        private readonly IDFConvertor BaseConverter = DefaultConvertor.TrimEnabled;

        public RemapNullConverter(object nullValue)
        {
            mNullValue = nullValue;
        }

        public object Convert(object value, ITypeDesc destType, IDFValidatorContext context)
        {
            // The base converter runs first and only its null output is replaced: with NullValue
            // 0, a null result becomes 0, while any other result passes through unchanged.
            object ret = BaseConverter.Convert(value, destType, context);
            if (ret == null)
                return NullValue;
            return ret;
        }

        /// <summary>
        /// Reports the wrapped converter's trim setting rather than keeping its own.
        /// </summary>
        public bool EnableTrim
        {
            get
            {
                return BaseConverter.EnableTrim;
            }
        }
        public object NullValue
        {
            get
            {
                return mNullValue;
            }
        }
    }
}
