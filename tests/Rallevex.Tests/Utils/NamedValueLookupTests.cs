/*
 * Stub settings give NamedValue<Color> the names Red, Green and Blue for 1 to 3, plus one mask,
 * "warm", that holds 1. They give LookupValue type 7, which has the logic name FileKind and the
 * pairs 1 "pdf" and 2 "doc". EnsureInit installs both stubs once per process under a lock, and
 * MoneyLookupFaultTests calls it before wrapping the lookup settings. The tests check parsing,
 * names, unknown values, masks and the storage type, plus LookupValue's round trips through text
 * and int.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class NamedValueLookupTests
    {
        /// <summary>
        /// An empty marker type that serves only as NamedValue's id type.
        /// </summary>
        public sealed class Color
        {
        }

        private sealed class TestNamedValueSettings : INamedValueSettings
        {
            public IEnumerable<NameValuePair> GetPairs(Type idType)
            {
                return new[] { new NameValuePair("Red", 1), new NameValuePair("Green", 2), new NameValuePair("Blue", 3) };
            }

            public short[] GetMask(Type idType, string mask)
            {
                // Any mask name other than "warm" gives null.
                return mask == "warm" ? new short[] { 1 } : null;
            }

            public string[] GetMasks(Type idType)
            {
                return new[] { "warm" };
            }

            public IEnumerable<Type> GetIdTypes()
            {
                return new[] { typeof(Color) };
            }
        }

        private sealed class TestLookupSettings : ILookupSettings
        {
            public IList<LookupPair> GetPairs(ushort typeId)
            {
                // Only type 7 has pairs; every other type gets null.
                if (typeId != 7)
                    return null;
                return new List<LookupPair> { Pair(1, "pdf"), Pair(2, "doc") };
            }

            public bool TryGetTypeID(string logicName, out ushort typeId)
            {
                // typeId is set to 7 even when the name does not match, so only the return value
                // tells whether the lookup succeeded.
                typeId = 7;
                return logicName == "FileKind";
            }

            public IEnumerable<ushort> GetAll()
            {
                return new ushort[] { 7 };
            }

            private static LookupPair Pair(ushort index, string name)
            {
                var pair = new LookupPair();
                pair.Index = index;
                pair.Name = name;
                return pair;
            }
        }

        private static readonly object mInitLock = new object();
        private static bool mInited;

        /// <summary>
        /// It is internal so that MoneyLookupFaultTests can install these settings before wrapping
        /// them.
        /// </summary>
        internal static void EnsureInit()
        {
            lock (mInitLock)
            {
                if (!mInited)
                {
                    NamedValue.Init(new TestNamedValueSettings());
                    LookupValue.Init(new TestLookupSettings());
                    mInited = true;
                }
            }
        }

        public NamedValueLookupTests()
        {
            EnsureInit();
        }

        [Fact]
        public void NamedValueTakesItsNamesFromTheSettings()
        {
            NamedValue<Color> green = NamedValue<Color>.Parse("Green");

            Assert.Equal(2, green.Value);
            Assert.Equal("Blue", new NamedValue<Color>(3).Name);
            // 9 has no name, so ToString falls back to the number.
            Assert.Equal("9", new NamedValue<Color>(9).ToString());
            Assert.Equal(new[] { "Red" }, NamedValue<Color>.GetNames("warm"));
            Assert.Equal("Green", NamedValue<Color>.GetDictionary()[2]);
            Assert.Equal(NamedValueStorageType.Byte, NamedValue.GetStorageType(typeof(Color)));
            NamedValue<Color> missing;
            // An unknown name makes TryParse return false instead of throwing.
            Assert.False(NamedValue<Color>.TryParse("Pink", out missing));
        }

        [Fact]
        public void LookupValueRoundTripsThroughItsText()
        {
            var doc = new LookupValue(7, 2);
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(LookupValue));

            Assert.Equal("doc", doc.ToString());
            // The "r" format puts the type ID and a slash before the name; plain ToString gives
            // only the name.
            Assert.Equal("7/doc", doc.ToString("r"));
            Assert.Equal(doc, converter.ConvertFrom("7/doc"));
            // The type can also be given by its logic name, which TryGetTypeID turns into 7.
            Assert.Equal(doc, converter.ConvertFrom("FileKind/doc"));
            Assert.Equal(doc, LookupValue.FromInt32(doc.ToInt32()));
            // Type 3 has no pairs, so both parts print as numbers.
            Assert.Equal("3/5", new LookupValue(3, 5).ToString("r"));
        }
    }
}
