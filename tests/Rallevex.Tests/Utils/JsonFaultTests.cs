/*
 * Checks that a DateTime before 1970, earlier than the Unix epoch, encodes to JSON and decodes
 * back to the same value.
 */
using System;
using System.IO;
using Rallevex.Utils.Json;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class JsonFaultTests
    {
        [Fact]
        public void DateBefore1970RoundTrips()
        {
            var when = new DateTime(1965, 5, 6, 7, 8, 9);
            var writer = new StringWriter();
            new Encoder(writer).Encode(when);

            Assert.Equal(when, Decoder.Decode(writer.ToString()));
        }
    }
}
