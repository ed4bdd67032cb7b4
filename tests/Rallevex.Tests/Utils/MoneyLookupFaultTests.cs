/*
 * A wrapper around the shared lookup settings adds type 9, whose indexes are 1, 2 and 5. The first
 * test installs the wrapper, checks that "9/pdf" formats and parses to index 5, and then puts the
 * previous settings back. The second test checks the "s" money format on values between -1 and 1.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class MoneyLookupFaultTests
    {
        /// <summary>NamedValueLookupTests' settings plus type 9, whose indexes have a gap.</summary>
        private sealed class GapLookupSettings : ILookupSettings
        {
            /// <summary>
            /// Every type other than 9 is passed on to this inner settings object.
            /// </summary>
            private readonly ILookupSettings mInner;

            public GapLookupSettings(ILookupSettings inner)
            {
                mInner = inner;
            }

            public IList<LookupPair> GetPairs(ushort typeId)
            {
                if (typeId != 9)
                    return mInner.GetPairs(typeId);
                // "pdf" is third in the list but has index 5, so parsing must use the pair's Index
                // and not its position in the list.
                return new List<LookupPair> { Pair(1, "doc"), Pair(2, "xls"), Pair(5, "pdf") };
            }

            public bool TryGetTypeID(string logicName, out ushort typeId)
            {
                return mInner.TryGetTypeID(logicName, out typeId);
            }

            public IEnumerable<ushort> GetAll()
            {
                return mInner.GetAll();
            }

            private static LookupPair Pair(ushort index, string name)
            {
                return new LookupPair { Index = index, Name = name };
            }
        }

        [Fact]
        public void LookupNameParsesToItsPairsIndex()
        {
            // The shared settings are installed first, so that "old" holds them and the wrapper
            // forwards to them.
            NamedValueLookupTests.EnsureInit();
            ILookupSettings old = LookupValue.Settings;
            LookupValue.Init(new GapLookupSettings(old));
            try
            {
                var pdf = new LookupValue(9, 5);
                Assert.Equal("9/pdf", pdf.ToString("r"));
                Assert.Equal(pdf, TypeDescriptor.GetConverter(typeof(LookupValue)).ConvertFrom("9/pdf"));
            }
            finally
            {
                // Puts back the settings held before the wrapper, so that later LookupValue tests
                // do not see type 9.
                LookupValue.Init(old);
            }
        }

        [Fact]
        public void SFormatKeepsTheLeadingZero()
        {
            // With 2 decimal places, 0.5 prints as "0.50", and -0.25 keeps both its sign and its
            // leading zero.
            Assert.Equal("0.50", 0.5m.EToString(new MoneySetting(2), "s"));
            Assert.Equal("-0.25", (-0.25m).EToString(new MoneySetting(2), "s"));
        }
    }
}
