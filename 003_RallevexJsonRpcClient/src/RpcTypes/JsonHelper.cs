/*
 * Converters read nested JSON through these helpers. ReadObject walks the property names and
 * passes each value to the adapter's handler or to SkipValue; ReadArray calls an item reader once
 * per element with its index; the WriteArray overloads wrap the items in BeginArray and EndArray.
 * Every reader step goes through NextNotEof and Expect, so a truncated or misshaped reply becomes
 * a JsonRpcException instead of a reader error.
 */
using System;
using System.Collections.Generic;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    /// <summary>
    /// Reader rules shared by the converters, as on the server: a reader starts on a value's first
    /// token and ends on its last. Unlike the server, an object key without a handler is skipped.
    /// </summary>
    internal static class JsonHelper
    {
        public interface IReadObjectAdapter
        {
            /// <summary>
            /// The handler for the value of key, or null to skip that value.
            /// </summary>
            Action<ForwardReader> GetHandler(string key);
        }

        public static void ReadObject(ForwardReader reader, IReadObjectAdapter adapter)
        {
            Expect(reader, TokenType.ObjectStart);
            // Steps past '{' onto the first key, or straight onto '}' for an empty object, in
            // which case the loop does not run.
            NextNotEof(reader);
            while (reader.TokenType == TokenType.PropertyName)
            {
                var key = (string)reader.Value;
                // The reader now stands on the value's first token, which is where both the
                // handler and SkipValue expect to start.
                NextNotEof(reader);
                var handler = adapter.GetHandler(key);
                if (handler != null)
                {
                    handler(reader);
                }
                else
                {
                    SkipValue(reader);
                }
                // The handler and SkipValue both stop on the value's last token, so one step lands
                // on the next key or on the closing '}'.
                NextNotEof(reader);
            }
            // Any token other than a key or '}' ends the loop and fails this check.
            Expect(reader, TokenType.ObjectEnd);
        }

        public static IEnumerable<T> ReadArray<T>(ForwardReader reader, Func<ForwardReader, T> itemReader)
        {
            var result = new List<T>();
            // The index is ignored; items are appended in array order.
            ReadArray(reader, (r, i) => result.Add(itemReader(r)));
            return result;
        }

        public static void ReadArray(ForwardReader reader, Action<ForwardReader, int> itemReader)
        {
            Expect(reader, TokenType.ArrayStart);
            NextNotEof(reader);
            // The loop stops on ']', so the reader ends on the array's last token as the reader
            // rule requires; "[]" runs no items.
            for (var i = 0; reader.TokenType != TokenType.ArrayEnd; ++i)
            {
                itemReader(reader, i);
                NextNotEof(reader);
            }
        }

        public static void WriteArray<T>(JsonWriter writer, IEnumerable<T> items, IRpcType rpcType)
        {
            WriteArray(writer, items, (w, x) => rpcType.ToJson(w, x));
        }

        public static void WriteArray<T>(JsonWriter writer, IEnumerable<T> items, Action<JsonWriter, T> write)
        {
            writer.BeginArray();
            foreach (var x in items)
            {
                write(writer, x);
            }
            writer.EndArray();
        }

        public static void WriteArray(JsonWriter writer, int count, Action<JsonWriter, int> write)
        {
            writer.BeginArray();
            for (var i = 0; i < count; ++i)
            {
                write(writer, i);
            }
            writer.EndArray();
        }

        /// <summary>
        /// Moves to the last token of the value the reader stands on.
        /// </summary>
        private static void SkipValue(ForwardReader reader)
        {
            // Counts open brackets. A scalar leaves depth at 0 and returns on its own token; for
            // [1,[2]] depth goes 1, 1, 2, 1, 0 and it returns on the final ']'.
            var depth = 0;
            do
            {
                switch (reader.TokenType)
                {
                    case TokenType.ObjectStart:
                    case TokenType.ArrayStart:
                        ++depth;
                        break;
                    case TokenType.ObjectEnd:
                    case TokenType.ArrayEnd:
                        --depth;
                        break;
                }
                if (depth == 0)
                {
                    return;
                }
                NextNotEof(reader);
            } while (true);
        }

        private static void NextNotEof(ForwardReader reader)
        {
            if (!reader.Next())
            {
                throw new JsonRpcException("unexpected end of json");
            }
        }

        private static void Expect(ForwardReader reader, TokenType tokenType)
        {
            if (reader.TokenType != tokenType)
            {
                throw new JsonRpcException("expected json " + tokenType + ", got " + reader.TokenType);
            }
        }
    }
}
