/*
 * Provides ForwardReader extensions that walk JSON arrays and objects, and JsonWriter extensions
 * that emit arrays. The readers share one cursor rule: an item or value reader starts on the
 * value's first token and leaves the reader on its last token. The helpers then advance past that
 * token themselves, so array and object reads end positioned on the closing bracket. Malformed
 * structure raises RequestFormatException with code 400.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rallevex.Json;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
    internal static class JsonHelper {
        /// <summary>
        /// Running out of input inside an array or object is a format error, not a normal end.
        /// </summary>
        private static void NextNotEof(this ForwardReader reader) {
            if (!reader.Next()) {
                throw new RequestFormatException(400);
            }
        }

        /// <summary>
        /// Confirms the opening token and then steps onto the first item or property, so the loops
        /// below start on content.
        /// </summary>
        private static void SkipTokenType(this ForwardReader reader, TokenType tokenType, int code = 400) {
            ExpectTokenType(reader, tokenType, code);
            reader.Next();
        }

        private static void ExpectTokenType(ForwardReader reader, TokenType tokenType, int code) {
            if (reader.TokenType != tokenType) {
                throw new RequestFormatException(code);
            }
        }

        #region Nested type: IReadObjectAdapter

        public interface IReadObjectAdapter<out T> {
            Action<ForwardReader, string> GetHandler(string key);
            T Result { get; }
        }

        #endregion

        public static IEnumerable<T> ReadArray<T>(this ForwardReader reader, Func<ForwardReader, T> itemReader) {
            return reader.ReadArrayWithIdx((r, i) => itemReader(r));
        }

        /// <summary>
        /// This is a lazy iterator: nothing is read until it is enumerated, and the caller must
        /// enumerate to the end before using the reader again. For "[]" nothing is yielded, because
        /// the reader is already on ArrayEnd after the skip.
        /// </summary>
        public static IEnumerable<T> ReadArrayWithIdx<T>(this ForwardReader reader, Func<ForwardReader, int, T> itemReader) {
            reader.SkipTokenType(TokenType.ArrayStart);
            for (var i = 0; reader.TokenType != TokenType.ArrayEnd; ++i) {
                yield return itemReader(reader, i);

                reader.NextNotEof();
            }
        }

        public static T ReadObject<T>(this ForwardReader reader, IReadObjectAdapter<T> adapter) {
            reader.SkipTokenType(TokenType.ObjectStart);
            while (reader.TokenType == TokenType.PropertyName) {
                var key = (string)reader.Value;
                reader.NextNotEof();
                // A null handler means the adapter rejects the key, which is reported as 400.
                var handler = adapter.GetHandler(key);
                if (handler != null) {
                    handler(reader, key);
                } else {
                    throw new RequestFormatException(400);
                }

                reader.NextNotEof();
            }

            ExpectTokenType(reader, TokenType.ObjectEnd, 400);
            return adapter.Result;
        }

        public static void WriteArray<T>(this JsonWriter writer, IEnumerable<T> enumerable, Action<JsonWriter, T> write) {
            writer.BeginArray();
            enumerable.EForEach(x => write(writer, x));
            writer.EndArray();
        }

        public static void WriteArray(this JsonWriter writer, int count, Action<JsonWriter, int> write) {
            writer.BeginArray();
            for (var i = 0; i < count; ++i) {
                write(writer, i);
            }

            writer.EndArray();
        }

        public static void WriteArray<T>(this JsonWriter writer, IEnumerable<T> enumerable, IRpcType rpcType) {
            writer.WriteArray(enumerable, (w, v) => rpcType.ToJson(w, v));
        }

        public static void WriteArray(this JsonWriter writer, IEnumerable enumerable, IRpcType rpcType) {
            // Non-generic sequences go to the private overload, with rpcType.ToJson bound as an
            // object callback.
            WriteArray(writer, enumerable, rpcType.ToJson);
        }

        private static void WriteArray(this JsonWriter writer, IEnumerable val, Action<JsonWriter, object> writeItem) {
            writer.BeginArray();
            foreach (var i in val) {
                writeItem(writer, i);
            }

            writer.EndArray();
        }
    }
}
