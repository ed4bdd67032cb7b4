// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Builds one TDS response (tokens) and sends it as packets.
    /// </summary>
    internal sealed class TdsWriter
    {
        public const int PacketSize = 4096;

        // Chinese_PRC_CI_AS: LCID 0x0804, ignore case/kana/width, code page 936.
        public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };

        private MemoryStream mBuf = new MemoryStream();

        public void Byte(int b)
        {
            mBuf.WriteByte((byte)b);
        }

        public void Bytes(byte[] b)
        {
            mBuf.Write(b, 0, b.Length);
        }

        public void UShort(int v)
        {
            Byte(v);
            Byte(v >> 8);
        }

        public void Int(int v)
        {
            Byte(v);
            Byte(v >> 8);
            Byte(v >> 16);
            Byte(v >> 24);
        }

        public void Long(long v)
        {
            Int((int)v);
            Int((int)(v >> 32));
        }

        public void BVarChar(string s)
        {
            s = s ?? string.Empty;
            Byte(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            UShort(s.Length);
            Bytes(Encoding.Unicode.GetBytes(s));
        }

        public void Done(int token, int status, int curCmd, long rowCount)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(rowCount);
        }

        public void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(newValue);
            Byte(oldValue.Length);
            Bytes(oldValue);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void Error(int number, int cls, string message)
        {
            string server = "SqlServerStandIn";
            // Every message goes out with state 1, this stub's fixed server name, an empty
            // procedure name and line number 1, unlike SQL Server, which sends its own instance
            // name and the line of the batch that raised the message.
            Byte(cls > 10 ? 0xAA : 0xAB);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int(number);
            Byte(1);
            Byte(cls);
            UsVarChar(message);
            BVarChar(server);
            BVarChar(string.Empty);
            Int(1);
        }

        public void ColMetadata(IList<Column> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (Column col in columns)
            {
                Int(0);
                // Every column is flagged nullable, unlike SQL Server, which reports each column's
                // declared nullability.
                UShort(0x0001 | 0x0008 | (col.Identity ? 0x0010 : 0));
                col.WriteTypeInfo(this);
                BVarChar(col.Name);
            }
        }

        public void Row(IList<Column> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
                columns[i].WriteValue(this, values[i]);
        }

        public bool IsEmpty
        {
            get { return mBuf.Length == 0; }
        }

        public void Send(Stream stream, int type)
        {
            byte[] data = mBuf.ToArray();
            mBuf = new MemoryStream();
            int pos = 0;
            int id = 1;
            do
            {
                int len = Math.Min(PacketSize - 8, data.Length - pos);
                bool last = pos + len == data.Length;
                byte[] packet = new byte[len + 8];
                packet[0] = (byte)type;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((len + 8) >> 8);
                packet[3] = (byte)(len + 8);
                packet[6] = (byte)id++;
                Buffer.BlockCopy(data, pos, packet, 8, len);
                stream.Write(packet, 0, packet.Length);
                pos += len;
            }
            while (pos < data.Length);
            stream.Flush();
        }
    }
}
