/*
 * Reads back, value by value, the byte layout RallevexBinaryWriter produces, using that writer's
 * mark and tag constants so both sides agree. Plain values go straight to BinaryReader. Arrays
 * read a count and then one tagged element each through ReadElement. A list is read by calling
 * ReadListBegin, then HasMoreElement before each element until it returns false, then ReadListEnd.
 * The mListEndRead flag carries the already consumed end mark between those last two calls, so
 * that byte is not read twice.
 */
using System;
using System.IO;
using System.Text;
using Rallevex.Utils.Serialization;

namespace Rallevex.Utils.IO
{
    /// <summary>
    /// Reads what RallevexBinaryWriter writes. It reads no more bytes than each value takes, so
    /// the stream position stays exact between reads.
    /// </summary>
    public class RallevexBinaryReader
    {
        /// <summary>
        /// Uses UTF-8 without a byte-order mark, the same encoding the writer's BinaryWriter uses,
        /// so length-prefixed strings decode to what was written.
        /// </summary>
        private readonly BinaryReader mReader;

        /// <summary>
        /// True only between a HasMoreElement that returned false and the ReadListEnd that follows;
        /// ReadListBegin clears it.
        /// </summary>
        private bool mListEndRead;

        public RallevexBinaryReader(Stream stream)
        {
            mReader = new BinaryReader(stream, new UTF8Encoding(false));
        }

        public string ReadString()
        {
            return mReader.ReadString();
        }

        public long ReadInt64()
        {
            return mReader.ReadInt64();
        }

        public decimal ReadDecimal()
        {
            return mReader.ReadDecimal();
        }

        public DateTime ReadDateTime()
        {
            // The writer stores DateTime.ToBinary, so FromBinary restores the Kind as well as the
            // ticks.
            return DateTime.FromBinary(mReader.ReadInt64());
        }

        public byte[] ReadByteArray()
        {
            int length = mReader.ReadInt32();
            byte[] bytes = mReader.ReadBytes(length);
            // ReadBytes returns a shorter array at end of stream instead of throwing: a prefix of
            // 10 with only 4 bytes left yields 4 bytes, which is turned here into
            // EndOfStreamException.
            if (bytes.Length != length)
            {
                throw new EndOfStreamException();
            }
            return bytes;
        }

        public object[] ReadArray()
        {
            object[] values = new object[mReader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ReadElement();
            }
            return values;
        }

        private object ReadElement()
        {
            // The writer's own tags are checked first: NullTag is 0, the same number as
            // TypeCode.Empty, and 100 to 102 lie above every TypeCode value.
            byte tag = mReader.ReadByte();
            switch (tag)
            {
                // A written null and a written DBNull both come back as DBNull.Value.
                case RallevexBinaryWriter.NullTag: return DBNull.Value;
                case RallevexBinaryWriter.BytesTag: return ReadByteArray();
                case RallevexBinaryWriter.GuidTag: return new Guid(mReader.ReadBytes(16));
                case RallevexBinaryWriter.SerializedTag: return SerializeUtil.BinDeserializeValue(ReadByteArray());
            }

            switch ((TypeCode)tag)
            {
                case TypeCode.Boolean: return mReader.ReadBoolean();
                // The writer stores a char as a 16-bit short, so it is read as Int16 and cast
                // back.
                case TypeCode.Char: return (char)mReader.ReadInt16();
                case TypeCode.SByte: return mReader.ReadSByte();
                case TypeCode.Byte: return mReader.ReadByte();
                case TypeCode.Int16: return mReader.ReadInt16();
                case TypeCode.UInt16: return mReader.ReadUInt16();
                case TypeCode.Int32: return mReader.ReadInt32();
                case TypeCode.UInt32: return mReader.ReadUInt32();
                case TypeCode.Int64: return mReader.ReadInt64();
                case TypeCode.UInt64: return mReader.ReadUInt64();
                case TypeCode.Single: return mReader.ReadSingle();
                case TypeCode.Double: return mReader.ReadDouble();
                case TypeCode.Decimal: return mReader.ReadDecimal();
                case TypeCode.DateTime: return ReadDateTime();
                case TypeCode.String: return mReader.ReadString();
                default:
                    throw new FormatException("[RallevexBinaryReader] unknown element tag " + tag);
            }
        }

        public void ReadListBegin()
        {
            ReadMark(RallevexBinaryWriter.ListBeginMark);
            mListEndRead = false;
        }

        /// <summary>
        /// Reads the mark before the next element: true for an element; false at the end of the
        /// list, whose end mark is then already read for ReadListEnd.
        /// </summary>
        public bool HasMoreElement()
        {
            byte mark = mReader.ReadByte();
            if (mark == RallevexBinaryWriter.ElementMark)
            {
                return true;
            }
            if (mark == RallevexBinaryWriter.ListEndMark)
            {
                mListEndRead = true;
                return false;
            }
            throw new FormatException("[RallevexBinaryReader] bad list mark " + mark);
        }

        public void ReadListEnd()
        {
            if (mListEndRead)
            {
                mListEndRead = false;
            }
            else
            {
                ReadMark(RallevexBinaryWriter.ListEndMark);
            }
        }

        private void ReadMark(byte expected)
        {
            byte mark = mReader.ReadByte();
            if (mark != expected)
            {
                throw new FormatException("[RallevexBinaryReader] bad list mark " + mark);
            }
        }
    }
}
