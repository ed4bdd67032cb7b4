using System;
using System.IO;
using System.Text;
using Rallevex.Utils.Serialization;

namespace Rallevex.Utils.IO
{
    /// <summary>
    /// Writes values in the form RallevexBinaryReader reads: BinaryWriter's encoding for plain
    /// values, a length before byte arrays, a type tag before each element of an Array, and
    /// one-byte marks for lists (begin, one mark before each element, end). Nothing is buffered,
    /// so the stream may be moved between writes.
    /// </summary>
    public class RallevexBinaryWriter
    {
        internal const byte ListBeginMark = 0xB0;
        internal const byte ElementMark = 0xB1;
        internal const byte ListEndMark = 0xB2;

        internal const byte NullTag = 0;
        internal const byte BytesTag = 100;
        internal const byte GuidTag = 101;
        internal const byte SerializedTag = 102;

        private readonly BinaryWriter mWriter;

        public RallevexBinaryWriter(Stream stream)
        {
            mWriter = new BinaryWriter(stream, new UTF8Encoding(false));
        }

        public void Write(string value)
        {
            mWriter.Write(value);
        }

        public void Write(long value)
        {
            mWriter.Write(value);
        }

        public void Write(decimal value)
        {
            mWriter.Write(value);
        }

        public void Write(DateTime value)
        {
            mWriter.Write(value.ToBinary());
        }

        public void Write(byte[] value)
        {
            mWriter.Write(value.Length);
            mWriter.Write(value);
        }

        /// <summary>
        /// Writes the length, then each element with its type tag; null and DBNull are both read
        /// back as DBNull. Types without a tag of their own are binary-serialized; the reader takes
        /// back only mscorlib's value types among them (SerializeUtil.BinDeserializeValue).
        /// </summary>
        public void Write(Array values)
        {
            mWriter.Write(values.Length);
            foreach (object value in values)
            {
                WriteElement(value);
            }
        }

        private void WriteElement(object value)
        {
            if (value == null || value is DBNull)
            {
                mWriter.Write(NullTag);
                return;
            }

            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                mWriter.Write(BytesTag);
                Write(bytes);
                return;
            }

            if (value is Guid)
            {
                mWriter.Write(GuidTag);
                mWriter.Write(((Guid)value).ToByteArray());
                return;
            }

            TypeCode code = Type.GetTypeCode(value.GetType());
            if (value.GetType().IsEnum)
            {
                code = TypeCode.Object;
            }
            switch (code)
            {
                case TypeCode.Boolean: mWriter.Write((byte)code); mWriter.Write((bool)value); return;
                case TypeCode.Char: mWriter.Write((byte)code); mWriter.Write((short)(char)value); return;
                case TypeCode.SByte: mWriter.Write((byte)code); mWriter.Write((sbyte)value); return;
                case TypeCode.Byte: mWriter.Write((byte)code); mWriter.Write((byte)value); return;
                case TypeCode.Int16: mWriter.Write((byte)code); mWriter.Write((short)value); return;
                case TypeCode.UInt16: mWriter.Write((byte)code); mWriter.Write((ushort)value); return;
                case TypeCode.Int32: mWriter.Write((byte)code); mWriter.Write((int)value); return;
                case TypeCode.UInt32: mWriter.Write((byte)code); mWriter.Write((uint)value); return;
                case TypeCode.Int64: mWriter.Write((byte)code); mWriter.Write((long)value); return;
                case TypeCode.UInt64: mWriter.Write((byte)code); mWriter.Write((ulong)value); return;
                case TypeCode.Single: mWriter.Write((byte)code); mWriter.Write((float)value); return;
                case TypeCode.Double: mWriter.Write((byte)code); mWriter.Write((double)value); return;
                case TypeCode.Decimal: mWriter.Write((byte)code); mWriter.Write((decimal)value); return;
                case TypeCode.DateTime: mWriter.Write((byte)code); Write((DateTime)value); return;
                case TypeCode.String: mWriter.Write((byte)code); mWriter.Write((string)value); return;
                default:
                    mWriter.Write(SerializedTag);
                    Write(SerializeUtil.BinSerialize(value));
                    return;
            }
        }

        public void WriteListBegin()
        {
            mWriter.Write(ListBeginMark);
        }

        public void NextElement()
        {
            mWriter.Write(ElementMark);
        }

        public void WriteListEnd()
        {
            mWriter.Write(ListEndMark);
        }
    }
}
