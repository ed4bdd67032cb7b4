/*
 * Generates 2048-bit RSA keys and stores their parameters as a sequence of length-prefixed byte
 * arrays. The private format holds eight fields in the order P, Q, D, DP, DQ, InverseQ, Exponent,
 * Modulus, and the public format holds only Exponent and Modulus. Each loader reads fields in
 * exactly the order its saver wrote them, so the two formats cannot be swapped. The file overloads
 * only open or create a FileStream around the stream versions.
 */
using System.IO;
using System.Security.Cryptography;

namespace Rallevex.Utils {
    public static class SecurityUtil {
        public static RSAParameters GenRSAKey() {
            using(var prov = new RSACryptoServiceProvider(2048)) {
                // Passing true exports the private fields as well. The parameters are plain
                // arrays, so they stay usable after the provider is disposed.
                return prov.ExportParameters(true);
            }
        }

        public static void SaveRSAPrivateKey(RSAParameters key, Stream stream) {
            WriteByteArray(stream, key.P);
            WriteByteArray(stream, key.Q);
            WriteByteArray(stream, key.D);
            WriteByteArray(stream, key.DP);
            WriteByteArray(stream, key.DQ);
            WriteByteArray(stream, key.InverseQ);
            WriteByteArray(stream, key.Exponent);
            WriteByteArray(stream, key.Modulus);
        }

        public static void SaveRSAPrivateKey(RSAParameters key, string fileName) {
            using(FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
                SaveRSAPrivateKey(key, stream);
            }
        }

        public static void SaveRSAPublicKey(RSAParameters key, Stream stream) {
            WriteByteArray(stream, key.Exponent);
            WriteByteArray(stream, key.Modulus);
        }

        public static void SaveRSAPublicKey(RSAParameters key, string fileName) {
            using(FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
                SaveRSAPublicKey(key, stream);
            }
        }

        public static RSAParameters LoadPrivateRSAKey(Stream stream) {
            return new RSAParameters() {
                P = ReadByteArray(stream),
                Q = ReadByteArray(stream),
                D = ReadByteArray(stream),
                DP = ReadByteArray(stream),
                DQ = ReadByteArray(stream),
                InverseQ = ReadByteArray(stream),
                Exponent = ReadByteArray(stream),
                Modulus = ReadByteArray(stream)
            };
        }

        public static RSAParameters LoadPrivateRSAKey(string fileName) {
            using(FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                return LoadPrivateRSAKey(stream);
            }
        }

        public static RSAParameters LoadPublicKey(Stream stream) {
            return new RSAParameters() {
                Exponent = ReadByteArray(stream),
                Modulus = ReadByteArray(stream)
            };
        }

        public static RSAParameters LoadPublicKey(string fileName) {
            using(FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
                return LoadPublicKey(stream);
            }
        }

        static byte[] ReadByteArray(Stream writer) {
            int len = 0;
            // Rebuilds the little-endian length: for example, the bytes 00 01 00 00 give 1 << 8 =
            // 256.
            for(int i = 0; i < 4; i++)
                len |= (writer.ReadByte() << (8 * i));
            // A zero length maps to null, so an empty array that was written comes back as null.
            if(len == 0)
                return null;
            byte[] result = new byte[len];
            writer.Read(result, 0, len);
            return result;
        }

        static void WriteByteArray(Stream writer, byte[] array) {
            // Null and empty arrays both write a length of four zero bytes and no data.
            if(array == null || array.Length == 0) {
                for(int i = 0; i < 4; i++)
                    writer.WriteByte(0);
            } else {
                var len = array.Length;
                for(int i = 0; i < 4; i++)
                    writer.WriteByte((byte)((len & (0xff << (8 * i))) >> (8 * i)));
                writer.Write(array, 0, array.Length);
            }
        }
    }
}
