/*
 * Serializes primitive values into a stream in a BIFF byte layout. Shorts and ushorts become two
 * bytes, low byte first. Strings become a one-byte length followed by GBK bytes, and arrays get a
 * short count prefix. Each Write returns the writer so calls can be chained, and Dispose closes
 * the underlying stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// Writes BIFF data to stream
    /// </summary>
    internal sealed class BiffWriter : IDisposable
    {
        /// <summary>
        /// Cap on encoded string bytes, so the length always fits in the single byte that
        /// Write(string) emits.
        /// </summary>
        const int MaxStringLength = 247;
        readonly Stream mStream;

        private static readonly Encoding mEncoding = Encoding.GetEncoding("gbk");
        public BiffWriter(Stream stream)
        {
            mStream = stream;
        }

        public BiffWriter Write(short value)
        {
            mStream.WriteByte((byte)(value & 0xff));
            mStream.WriteByte((byte)(value >> 8));
            return this;
        }

        public BiffWriter Write(ushort value)
        {
            mStream.WriteByte((byte)value);
            mStream.WriteByte((byte)(value >> 8));
            return this;
        }

        public BiffWriter Write(byte value)
        {
            mStream.WriteByte(value);
            return this;
        }

        public BiffWriter Write(string value)
        {
            byte[] buf = mEncoding.GetBytes(value);
            // Truncates to the cap: text whose encoding is 300 bytes writes length 247 and only
            // its first 247 bytes.
            int length = Math.Min(MaxStringLength, buf.Length);
            Write((byte)length);
            mStream.Write(buf, 0, length);
            return this;
        }

        public BiffWriter Write(short[] arr)
        {
            Write((short)arr.Length);
            foreach (short x in arr)
                Write(x);
            return this;
        }

        public BiffWriter Write(double val)
        {
            // BitConverter follows the machine's byte order, unlike the explicit low-byte-first
            // shorts above.
            byte[] buff = BitConverter.GetBytes(val);
            mStream.Write(buff, 0, buff.Length);
            return this;
        }

        public BiffWriter Write(bool flag)
        {
            // A boolean takes two bytes, holding 1 or 0.
            return Write((short)(flag ? 1 : 0));
        }

        public BiffWriter Write(int val)
        {
            mStream.Write(BitConverter.GetBytes(val), 0, 4);
            return this;
        }

        /// <summary>
        /// Returns the byte count Write(string) will emit for the text, not counting the length
        /// byte, so callers can size records in advance.
        /// </summary>
        public static int GetLength(String value)
        {
            int length = mEncoding.GetByteCount(value);
            return Math.Min(length, MaxStringLength);
        }

        #region IDisposable Members
        public void Dispose()
        {
            mStream.Dispose();
        }
        #endregion

    }
}
