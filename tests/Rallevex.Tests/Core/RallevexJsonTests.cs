/*
 * Exercises the Rallevex.Json pieces on small inputs. ForwardReader is pulled with Next until Next
 * returns false, and each step exposes TokenType and Value. JsonWriter is driven by Begin, End and
 * WriteName calls and must place the commas itself. JsonHelper wraps a DateTime as a seconds count
 * inside a datetime marker and parses it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rallevex.Json;
using Xunit;

namespace Rallevex.Tests.Core
{
    public class RallevexJsonTests
    {
        [Fact]
        public void ReaderGivesTokensOfNestedValuesWithNumbersAsDoubleAndEscapesDecoded()
        {
            var reader = new ForwardReader("{\"a\": [1, -2.5e1, true], \"b\": {\"c\": \"q\\\"\\\\\\/\\u0041\\n\", \"d\": null}}");
            var tokens = new List<Tuple<TokenType, object>>();
            while (reader.Next())
            {
                tokens.Add(Tuple.Create(reader.TokenType, reader.Value));
            }

            Assert.Equal(new[]
            {
                Tuple.Create(TokenType.ObjectStart, (object)null),
                Tuple.Create(TokenType.PropertyName, (object)"a"),
                Tuple.Create(TokenType.ArrayStart, (object)null),
                Tuple.Create(TokenType.Number, (object)1.0),
                Tuple.Create(TokenType.Number, (object)(-25.0)),
                Tuple.Create(TokenType.Boolean, (object)true),
                Tuple.Create(TokenType.ArrayEnd, (object)null),
                Tuple.Create(TokenType.PropertyName, (object)"b"),
                Tuple.Create(TokenType.ObjectStart, (object)null),
                Tuple.Create(TokenType.PropertyName, (object)"c"),
                Tuple.Create(TokenType.String, (object)"q\"\\/A\n"),
                Tuple.Create(TokenType.PropertyName, (object)"d"),
                Tuple.Create(TokenType.Null, (object)null),
                Tuple.Create(TokenType.ObjectEnd, (object)null),
                Tuple.Create(TokenType.ObjectEnd, (object)null),
            }, tokens);
            // After the last ObjectEnd, Next returns false and TokenType resets to None.
            Assert.Equal(TokenType.None, reader.TokenType);

            var bad = new ForwardReader("[tru]");
            bad.Next();
            // The first Next gives ArrayStart; the second hits the cut-short literal and throws.
            Assert.Throws<FormatException>(() => bad.Next());
        }

        [Fact]
        public void WriterPutsCommasBetweenNestedItemsAndEscapesStrings()
        {
            var text = new StringWriter();
            using (var writer = new JsonWriter(text))
            {
                writer.BeginObject();
                writer.WriteName("list");
                writer.BeginArray();
                writer.Write(1);
                writer.Write(2.5);
                // EmptyArray and EmptyObject each count as one item, so commas go around them just
                // as around values.
                writer.EmptyArray();
                writer.EmptyObject();
                writer.WriteNull();
                writer.EndArray();
                writer.WriteName("s");
                writer.Write("a\"b\\c\n\u0001");
                writer.WriteName("ok");
                writer.Write(false);
                writer.EndObject();
            }

            Assert.Equal("{\"list\":[1,2.5,[],{},null],\"s\":\"a\\\"b\\\\c\\n\\u0001\",\"ok\":false}", text.ToString());
        }

        [Fact]
        public void DateTimeGoesOnTheWireAsSecondsSince1970AndBack()
        {
            var time = new DateTime(2020, 1, 2, 3, 4, 5, 500);

            string wire = JsonHelper.EncodeDateTime(time);

            // The 500 ms survive as the .5 fraction of the seconds count, and the marker's slashes
            // are escaped.
            Assert.Equal("\\/datetime(1577934245.5)\\/", wire);
            Assert.Equal(time, JsonHelper.DecodeDateTime(wire));
            Assert.Throws<FormatException>(() => JsonHelper.DecodeDateTime("2020-01-02"));
        }
    }
}
