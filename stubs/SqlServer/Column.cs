// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
    internal enum ColumnKind
    {
        Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, Money, DateTime, DateTime2, Time, NVarChar, VarBinary, Guid
    }

    /// <summary>
    /// One result column: its TDS type and how its values are written.
    /// </summary>
    internal sealed class Column
    {
        private static readonly DateTime mBase1900 = new DateTime(1900, 1, 1);

        public string Name;
        public ColumnKind Kind;
        public int Precision = 18;
        public int Scale;
        public bool Max;
        public bool Identity;

        public Column(string name, ColumnKind kind)
        {
            Name = name;
            Kind = kind;
        }

        public void WriteTypeInfo(TdsWriter w)
        {
            switch (Kind)
            {
                case ColumnKind.Int: w.Byte(0x26); w.Byte(4); break;
                case ColumnKind.BigInt: w.Byte(0x26); w.Byte(8); break;
                case ColumnKind.SmallInt: w.Byte(0x26); w.Byte(2); break;
                case ColumnKind.TinyInt: w.Byte(0x26); w.Byte(1); break;
                case ColumnKind.Bit: w.Byte(0x68); w.Byte(1); break;
                case ColumnKind.Float: w.Byte(0x6D); w.Byte(8); break;
                case ColumnKind.Real: w.Byte(0x6D); w.Byte(4); break;
                // Every decimal is declared, and written by WriteDecimal, with the 17-byte length
                // whatever its precision. SQL Server sends 5, 9, 13 or 17 bytes depending on the
                // precision.
                case ColumnKind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(Precision); w.Byte(Scale); break;
                case ColumnKind.Money: w.Byte(0x6E); w.Byte(8); break;
                case ColumnKind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                // datetime2 and time always declare scale 7, whatever scale the column was created
                // with, unlike SQL Server, which sends the declared scale.
                case ColumnKind.DateTime2: w.Byte(0x2A); w.Byte(7); break;
                case ColumnKind.Time: w.Byte(0x29); w.Byte(7); break;
                // A non-max character or binary column always declares 8000 bytes, not the
                // column's declared length as SQL Server does.
                case ColumnKind.NVarChar: w.Byte(0xE7); w.UShort(Max ? 0xFFFF : 8000); w.Bytes(TdsWriter.Collation); break;
                case ColumnKind.VarBinary: w.Byte(0xA5); w.UShort(Max ? 0xFFFF : 8000); break;
                case ColumnKind.Guid: w.Byte(0x24); w.Byte(16); break;
            }
        }

        public void WriteValue(TdsWriter w, object value)
        {
            if (value == null || value is DBNull)
            {
                if (Kind == ColumnKind.NVarChar || Kind == ColumnKind.VarBinary)
                {
                    if (Max)
                        w.Long(-1);
                    else
                        w.UShort(0xFFFF);
                }
                else
                    w.Byte(0);
                return;
            }
            switch (Kind)
            {
                case ColumnKind.Int: w.Byte(4); w.Int((int)Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                case ColumnKind.BigInt: w.Byte(8); w.Long(Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                case ColumnKind.SmallInt: w.Byte(2); w.UShort((int)Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                case ColumnKind.TinyInt: w.Byte(1); w.Byte((int)Convert.ToInt64(value, CultureInfo.InvariantCulture)); break;
                case ColumnKind.Bit: w.Byte(1); w.Byte(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0); break;
                case ColumnKind.Float: w.Byte(8); w.Long(BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture))); break;
                case ColumnKind.Real: w.Byte(4); w.Bytes(BitConverter.GetBytes(Convert.ToSingle(value, CultureInfo.InvariantCulture))); break;
                case ColumnKind.Decimal: WriteDecimal(w, Convert.ToDecimal(value, CultureInfo.InvariantCulture)); break;
                case ColumnKind.Money:
                    long money = (long)decimal.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture) * 10000m);
                    w.Byte(8);
                    w.Int((int)(money >> 32));
                    w.Int((int)money);
                    break;
                case ColumnKind.DateTime:
                    DateTime dt = (DateTime)value;
                    w.Byte(8);
                    w.Int((dt.Date - mBase1900).Days);
                    w.Int((int)Math.Round(dt.TimeOfDay.Ticks / 10000m * 0.3m));
                    break;
                case ColumnKind.DateTime2:
                    DateTime dt2 = (DateTime)value;
                    long ticks = dt2.TimeOfDay.Ticks;
                    int days = (int)(dt2.Date.Ticks / TimeSpan.TicksPerDay);
                    w.Byte(8);
                    w.Int((int)ticks);
                    w.Byte((int)(ticks >> 32));
                    w.Byte(days);
                    w.Byte(days >> 8);
                    w.Byte(days >> 16);
                    break;
                case ColumnKind.Time:
                    long time = ((TimeSpan)value).Ticks;
                    w.Byte(5);
                    w.Int((int)time);
                    w.Byte((int)(time >> 32));
                    break;
                case ColumnKind.NVarChar: WriteBytes(w, Encoding.Unicode.GetBytes((string)value)); break;
                case ColumnKind.VarBinary: WriteBytes(w, (byte[])value); break;
                case ColumnKind.Guid: w.Byte(16); w.Bytes(((Guid)value).ToByteArray()); break;
            }
        }

        private void WriteBytes(TdsWriter w, byte[] data)
        {
            if (!Max)
            {
                w.UShort(data.Length);
                w.Bytes(data);
                return;
            }
            w.Long(data.Length);
            if (data.Length > 0)
            {
                w.Int(data.Length);
                w.Bytes(data);
            }
            w.Int(0);
        }

        private void WriteDecimal(TdsWriter w, decimal value)
        {
            value = decimal.Round(value, Scale);
            decimal scaled = Math.Abs(value);
            for (int i = 0; i < Scale; i++)
                scaled *= 10m;
            scaled = decimal.Truncate(scaled);
            int[] bits = decimal.GetBits(scaled);
            w.Byte(17);
            w.Byte(value < 0 ? 0 : 1);
            w.Int(bits[0]);
            w.Int(bits[1]);
            w.Int(bits[2]);
            w.Int(0);
        }
    }
}
