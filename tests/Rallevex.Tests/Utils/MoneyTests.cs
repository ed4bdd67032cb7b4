/*
 * Tests Money<Rmb> against a settings stub that gives every id type 2 decimal places. The tests
 * cover rounding on assignment, arithmetic that returns decimals, and a null operand to Money.Add
 * giving null. They also cover the format codes and the type converter. EnsureInit runs Money.Init
 * only once per process, under a lock, however many test instances the constructor makes.
 */
using System;
using System.Globalization;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class MoneyTests
    {
        /// <summary>
        /// An empty marker type that serves only as Money's type argument.
        /// </summary>
        public sealed class Rmb
        {
        }

        private sealed class TestMoneySettings : IMoneySettings
        {
            public MoneySetting GetSetting(Type idType)
            {
                // Ignores idType, so every Money<T> rounds to 2 places.
                return new MoneySetting(2);
            }
        }

        private static readonly object mInitLock = new object();
        private static bool mInited;

        internal static void EnsureInit()
        {
            lock (mInitLock)
            {
                if (!mInited)
                {
                    Money.Init(new TestMoneySettings());
                    mInited = true;
                }
            }
        }

        public MoneyTests()
        {
            EnsureInit();
        }

        [Fact]
        public void ValuesAreRoundedToThePrecisionAndArithmeticGivesDecimals()
        {
            // At 2 places 1.005 rounds up to 1.01, so price + tax is 1.01 + 2 = 3.01 rather than
            // 3.005.
            Money<Rmb> price = 1.005m;
            Money<Rmb> tax = 2;

            Assert.Equal(1.01m, price.Value);
            Assert.Equal(3.01m, price + tax);
            Assert.Equal(-1.01m, (-price).Value);
            Assert.True(price == 1.01m);
            Assert.Equal(2.02m, price * 2);
            Assert.Equal(3.01m, Money.Add<Rmb, Rmb>(price, tax));
            // When one operand is null, Add returns null instead of treating it as zero.
            Assert.Null(Money.Add<Rmb, Rmb>(price, null));
        }

        [Fact]
        public void FormatsFollowTheFormatCodes()
        {
            Money<Rmb> value = 1234.5m;

            // Plain ToString drops the trailing zero, "c" pads to 2 places, and "s" also adds
            // group separators.
            Assert.Equal("1234.5", value.ToString());
            Assert.Equal("1234.50", value.ToString("c"));
            Assert.Equal("1,234.50", value.ToString("s"));
            Assert.Equal("25%", 0.25m.EToString(new MoneySetting(2), "p"));
            // "C" writes 10.5 as an amount in Chinese capital numerals.
            Assert.Equal("壹拾元伍角整", 10.5m.EToString(new MoneySetting(2), "C"));
        }

        [Fact]
        public void TypeConverterParsesTextIntoRoundedMoney()
        {
            var converter = Converter.GetConverter(typeof(Money<Rmb>));

            var parsed = (Money<Rmb>)converter.ConvertFrom(null, CultureInfo.InvariantCulture, "12.345");

            // The text "12.345" is rounded to 12.35 when parsed.
            Assert.Equal(12.35m, parsed.Value);
            // GetIDType looks through the Nullable wrapper to the Rmb type argument.
            Assert.Equal(typeof(Rmb), Money.GetIDType(typeof(Money<Rmb>?)));
            Assert.Equal(7m, ((Money<Rmb>)Money.Create(typeof(Rmb), 7m)).Value);
        }
    }
}
