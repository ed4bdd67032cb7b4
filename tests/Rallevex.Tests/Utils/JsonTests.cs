/*
 * Sends a mixed dictionary through the JSON Encoder and Decoder and checks that each value comes
 * back with its CLR type. It also checks that cut-off text and an unsupported value each raise a
 * specific exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rallevex.Utils.Json;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class JsonTests
    {
        [Fact]
        public void EncodedDocumentDecodesToTheSameValues()
        {
            // 3000000000 is larger than int.MaxValue, so it must come back as a long, while 1 must
            // stay an int and 5M a decimal; Assert.Equal compares the boxed values, type included.
            var doc = new Dictionary<string, object>
            {
                { "int", 1 },
                { "long", 3000000000L },
                { "dec", 5M },
                { "text", "a\"b\n" },
                { "flag", true },
                { "none", null },
                { "list", new object[] { 1, "x" } },
                { "when", new DateTime(2020, 1, 2, 3, 4, 5) },
            };
            var writer = new StringWriter();
            new Encoder(writer).Encode(doc);

            var back = (Dictionary<string, object>)Decoder.Decode(writer.ToString());

            Assert.Equal(1, back["int"]);
            Assert.Equal(3000000000L, back["long"]);
            Assert.Equal(5M, back["dec"]);
            Assert.Equal("a\"b\n", back["text"]);
            Assert.Equal(true, back["flag"]);
            Assert.Null(back["none"]);
            // The cast to IEnumerable<object> makes the comparison go element by element, whatever
            // collection type the decoder returns.
            Assert.Equal(new object[] { 1, "x" }, (IEnumerable<object>)back["list"]);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), back["when"]);
        }

        [Fact]
        public void MalformedTextThrowsFormatException()
        {
            // The text stops right after the colon, with no value.
            Assert.Throws<FormatException>(() => Decoder.Decode("{\"a\":"));
        }

        [Fact]
        public void UnsupportedValueIsRefused()
        {
            // The encoder has no JSON form for Guid, so Encode throws instead of writing text.
            Assert.Throws<NotSupportedException>(() => new Encoder(new StringWriter()).Encode(Guid.Empty));
        }
    }
}
