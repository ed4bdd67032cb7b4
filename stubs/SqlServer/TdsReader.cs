// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// The TYPE_INFO of a value the client sends (RPC parameter or bulk-load column).
    /// </summary>
    internal sealed class TypeInfo
    {
        public int Type;
        public int Length;
        public int Precision;
        public int Scale;
        public byte[] Collation;
        public bool Plp;
    }

    /// <summary>
    /// Reads the payload of one client message.
    /// </summary>
    internal sealed class TdsReader
    {
        private static readonly DateTime mBase1900 = new DateTime(1900, 1, 1);
        private readonly byte[] mData;
        private int mPos;

        public TdsReader(byte[] data)
        {
            mData = data;
        }

        public int Position
        {
            get { return mPos; }
            set { mPos = value; }
        }

        public int Length()
        {
            return mData.Length;
        }

        public int Peek()
        {
            return mData[mPos];
        }

        public bool EOF
        {
            get { return mPos >= mData.Length; }
        }

        public int Byte()
        {
            return mData[mPos++];
        }

        public int UShort()
        {
            int v = mData[mPos] | (mData[mPos + 1] << 8);
            mPos += 2;
            return v;
        }

        public int Int()
        {
            int v = BitConverter.ToInt32(mData, mPos);
            mPos += 4;
            return v;
        }

        public long Long()
        {
            long v = BitConverter.ToInt64(mData, mPos);
            mPos += 8;
            return v;
        }

        public byte[] Bytes(int n)
        {
            byte[] b = new byte[n];
            Buffer.BlockCopy(mData, mPos, b, 0, n);
            mPos += n;
            return b;
        }

        public string Unicode(int chars)
        {
            string s = Encoding.Unicode.GetString(mData, mPos, chars * 2);
            mPos += chars * 2;
            return s;
        }

        public string BVarChar()
        {
            return Unicode(Byte());
        }

        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(mData, mPos);
            mPos += total;
        }

        public TypeInfo ReadTypeInfo()
        {
            TypeInfo t = new TypeInfo();
            t.Type = Byte();
            switch (t.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    t.Length = Byte();
                    break;
                case 0x6A: case 0x6C:
                    t.Length = Byte();
                    t.Precision = Byte();
                    t.Scale = Byte();
                    break;
                case 0x29: case 0x2A: case 0x2B:
                    t.Scale = Byte();
                    break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    t.Length = UShort();
                    t.Collation = Bytes(5);
                    t.Plp = t.Length == 0xFFFF;
                    break;
                case 0xA5: case 0xAD:
                    t.Length = UShort();
                    t.Plp = t.Length == 0xFFFF;
                    break;
                case 0x63: case 0x23:
                    t.Length = Int();
                    t.Collation = Bytes(5);
                    break;
                case 0x22:
                    t.Length = Int();
                    break;
                case 0xF1:
                    // An XML schema collection, when present, is read past and ignored, so typed
                    // XML values are not checked against it as SQL Server would check them.
                    if (Byte() != 0)
                    {
                        BVarChar();
                        BVarChar();
                        Unicode(UShort());
                    }
                    t.Plp = true;
                    break;
            }
            return t;
        }

        /// <summary>Reads one value; text/ntext/image come as a 4-byte length and the data (RPC form).</summary>
        public object ReadValue(TypeInfo t)
        {
            switch (t.Type)
            {
                case 0x30: return (byte)Byte();
                case 0x34: return (short)UShort();
                case 0x38: return Int();
                case 0x7F: return Long();
                case 0x32: return Byte() != 0;
                case 0x3B: return BitConverter.ToSingle(Bytes(4), 0);
                case 0x3E: return BitConverter.Int64BitsToDouble(Long());
                case 0x3C: return Money(8);
                case 0x7A: return Money(4);
                case 0x3D: return DateTimeValue(8);
                case 0x3A: return DateTimeValue(4);
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: case 0xF1:
                    byte[] data = t.Plp ? ReadPlp() : ReadUShortLen();
                    return data == null ? null : Decode(t, data);
                case 0x63: case 0x23: case 0x22:
                    int len = Int();
                    return len < 0 ? null : Decode(t, Bytes(len));
            }

            int n = Byte();
            if (n == 0)
                return null;
            switch (t.Type)
            {
                case 0x26:
                    if (n == 1) return (byte)Byte();
                    if (n == 2) return (short)UShort();
                    if (n == 4) return Int();
                    return Long();
                case 0x68: return Byte() != 0;
                case 0x6D: return n == 4 ? (object)BitConverter.ToSingle(Bytes(4), 0) : BitConverter.Int64BitsToDouble(Long());
                case 0x6E: return Money(n);
                case 0x6F: return DateTimeValue(n);
                case 0x24: return new Guid(Bytes(16));
                case 0x6A: case 0x6C:
                    bool positive = Byte() == 1;
                    byte[] m = new byte[16];
                    Buffer.BlockCopy(mData, mPos, m, 0, n - 1);
                    mPos += n - 1;
                    decimal d = new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, (byte)t.Scale);
                    return d;
                case 0x28: return DateValue();
                case 0x29: return TimeValue(n, t.Scale);
                case 0x2A:
                    TimeSpan time = TimeValue(n - 3, t.Scale);
                    return DateValue().Add(time);
                case 0x2B:
                    TimeSpan utcTime = TimeValue(n - 5, t.Scale);
                    DateTime utc = DateValue().Add(utcTime);
                    int offset = (short)UShort();
                    // The offset is folded into the time and then lost, so the value comes back as
                    // a plain DateTime, whereas SQL Server keeps the offset of a datetimeoffset
                    // value.
                    return utc.AddMinutes(offset);
            }
            // Types with no case above, such as sql_variant or CLR user-defined types, end in this
            // exception, while SQL Server accepts them as parameters.
            throw new InvalidDataException("TDS type 0x" + t.Type.ToString("X2") + " is not served");
        }

        private byte[] ReadUShortLen()
        {
            int len = UShort();
            return len == 0xFFFF ? null : Bytes(len);
        }

        private byte[] ReadPlp()
        {
            long total = Long();
            if (total == -1)
                return null;
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0)
                    break;
                ms.Write(mData, mPos, chunk);
                mPos += chunk;
            }
            return ms.ToArray();
        }

        private static object Decode(TypeInfo t, byte[] data)
        {
            switch (t.Type)
            {
                case 0xE7: case 0xEF: case 0x63:
                    return Encoding.Unicode.GetString(data);
                case 0xF1:
                    return Encoding.Unicode.GetString(data).TrimStart('\uFEFF');
                case 0xA7: case 0xAF: case 0x23:
                    return CodePage(t.Collation).GetString(data);
            }
            return data;
        }

        private static Encoding CodePage(byte[] collation)
        {
            int lcid = collation == null ? 0 : (collation[0] | (collation[1] << 8) | ((collation[2] & 0x0F) << 16));
            // Only a collation whose LCID is 0x0804 gets code page 936; every other collation, and
            // a missing one, decodes as 1252, whereas SQL Server takes the code page from the
            // collation itself.
            return lcid == 0x0804 ? Encoding.GetEncoding(936) : Encoding.GetEncoding(1252);
        }

        private decimal Money(int n)
        {
            if (n == 4)
                return Int() / 10000m;
            long hi = Int();
            long lo = (uint)Int();
            return ((hi << 32) | lo) / 10000m;
        }

        private DateTime DateTimeValue(int n)
        {
            if (n == 4)
            {
                int days = UShort();
                int minutes = UShort();
                return mBase1900.AddDays(days).AddMinutes(minutes);
            }
            int d = Int();
            long ticks300 = (uint)Int();
            return mBase1900.AddDays(d).AddTicks((long)Math.Round(ticks300 * 10000000m / 300m));
        }

        private DateTime DateValue()
        {
            int days = mData[mPos] | (mData[mPos + 1] << 8) | (mData[mPos + 2] << 16);
            mPos += 3;
            return new DateTime(days * TimeSpan.TicksPerDay);
        }

        private TimeSpan TimeValue(int n, int scale)
        {
            long v = 0;
            for (int i = 0; i < n; i++)
                v |= (long)mData[mPos + i] << (8 * i);
            mPos += n;
            for (int i = scale; i < 7; i++)
                v *= 10;
            return new TimeSpan(v);
        }
    }
}
