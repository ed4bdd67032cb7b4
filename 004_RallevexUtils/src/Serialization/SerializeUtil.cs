using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;

namespace Rallevex.Utils.Serialization
{
    /// <summary>
    /// Serialize/Deserialize工具类.
    /// </summary>
    public static class SerializeUtil {
        public static byte[] BinSerialize(object obj) {
            Debug.Assert(obj != null);
            MemoryStream stream = new MemoryStream();
            BinSerialize(obj, stream);
            // The length must be read before Close. GetBuffer may be larger than the data, so only
            // the first Length bytes are copied.
            byte[] result = new byte[stream.Length];
            stream.Close();
            Array.Copy(stream.GetBuffer(), 0, result, 0, result.Length);
            return result;
        }

        public static void BinSerialize(object obj, Stream stream) {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, obj);
        }

        public static object BinDeserialize(byte[] buf) {
            Debug.Assert(buf != null);
            return BinDeserialize(new MemoryStream(buf, false));
        }

        public static object BinDeserialize(Stream stream) {
            BinaryFormatter formatter = new BinaryFormatter();
            return formatter.UnsafeDeserialize(stream, null);
        }

        /// <summary>
        /// Makes a deep copy by a binary round trip, so every object in the graph must be
        /// serializable.
        /// </summary>
        public static object Clone(object value) {
            using(Stream stream = new MemoryStream()) {
                BinSerialize(value, stream);
                // Rewind so that deserialization starts at the data just written.
                stream.Seek(0, SeekOrigin.Begin);
                return BinDeserialize(stream);
            }
        }
    }
}
