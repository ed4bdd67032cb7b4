/*
 * An immutable pair of precision and default format, which Money<T> captures once per type. An
 * empty DefaultFormat makes formatting fall back to the plain precision-based pattern.
 */
namespace Rallevex.Utils
{
    public struct MoneySetting
    {
        public readonly int Precision;
        public readonly string DefaultFormat;

        public MoneySetting(int precision) : this(precision, string.Empty) { }
        public MoneySetting(int precision, string defaultFormat)
        {
            this.Precision = precision;
            this.DefaultFormat = defaultFormat;
        }
    }
}
