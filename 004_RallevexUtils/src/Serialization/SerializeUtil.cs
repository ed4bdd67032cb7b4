/*
 * Turns objects into bytes with BinaryFormatter and back, over a byte array or a caller's stream.
 * The array overloads wrap a MemoryStream and call the stream overloads. Clone runs both
 * directions on one stream to make a deep copy. BinDeserializeValue also installs a binder that
 * checks each type name in the data before any object is built.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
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
            // Length is read before Close because a closed MemoryStream throws on Length.
            // GetBuffer returns the whole internal buffer, which is usually longer than the
            // written data, so only Length bytes are copied.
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
            // The stream is opened read-only, so deserialization cannot write into the caller's
            // array.
            return BinDeserialize(new MemoryStream(buf, false));
        }

        public static object BinDeserialize(Stream stream) {
            BinaryFormatter formatter = new BinaryFormatter();
            return formatter.UnsafeDeserialize(stream, null);
        }

        /// <summary>
        /// Deserializes data read from a file: only a Type (mscorlib's UnitySerializationHolder) or a
        /// value type of mscorlib, such as TimeSpan, is created; any other type is refused.
        /// </summary>
        public static object BinDeserializeValue(byte[] buf) {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new ValueBinder();
            return formatter.Deserialize(new MemoryStream(buf, false));
        }

        private sealed class ValueBinder : SerializationBinder {
            public override Type BindToType(string assemblyName, string typeName) {
                // Only the simple assembly name is compared, so version, culture and public key in
                // assemblyName are ignored. A type from any other assembly, or a name the core
                // assembly doesn't define, leaves type null and is refused below.
                Type type = new System.Reflection.AssemblyName(assemblyName).Name == typeof(object).Assembly.GetName().Name
                    ? typeof(object).Assembly.GetType(typeName) : null;
                if (type == null || !(type.IsValueType || typeName == "System.UnitySerializationHolder"))
                    throw new SerializationException("[SerializeUtil] " + typeName + ", " + assemblyName + " is not deserialized here");
                return type;
            }
        }

        public static object Clone(object value) {
            using(Stream stream = new MemoryStream()) {
                BinSerialize(value, stream);
                // Serializing leaves the position at the end of the data, so without this rewind
                // deserialization would read nothing.
                stream.Seek(0, SeekOrigin.Begin);
                return BinDeserialize(stream);
            }
        }
    }
}
