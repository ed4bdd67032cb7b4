/*
 * Reads an HTTP message from a socket as a forward-only stream, stopping after a set byte count,
 * which is int.MaxValue when none is given. ReadLine pulls single bytes through ReadByte, which
 * receives 1024-byte chunks into mReadBuf. Read first drains whatever is left in that buffer
 * before touching the socket, so header parsing and body reading share one connection without
 * losing bytes. mPosition counts bytes taken from the socket, not bytes handed out. SetLength
 * restarts that count from the buffered bytes, so a body length can be applied once the headers
 * are read. In DEBUG builds received bytes can be copied to a dump file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

using Rallevex.Utils.IO;

namespace Rallevex.Utils.Net
{
    public class HttpReadStream : Stream
    {
        readonly Socket mSocket;

        Stream OutputDump;
        static int dumpCount;

        [System.Diagnostics.Conditional("DEBUG")]
        public void EnableDump()
        {
            // The modulo cycles through five file names, so later dumps overwrite earlier ones;
            // Conditional removes calls to these helpers outside DEBUG builds.
            OutputDump = FS.OpenWrite("dump" + (++dumpCount) % 5, 4096, false);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        void Dump(byte[] buf, int size)
        {
            if (OutputDump != null)
            {
                OutputDump.Write(buf, 0, size);
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        void CloseDump()
        {
            if (OutputDump != null)
            {
                OutputDump.Close();
            }
        }

        public HttpReadStream(Socket socket)
            : this(socket, int.MaxValue)
        {
        }

        public HttpReadStream(Socket socket, int length)
        {
            mSocket = socket;
            mLength = length;
            // 300000 ms is five minutes per blocking Receive; doRead retries when it times out.
            socket.ReceiveTimeout = 300000;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
        }

        public override long Length
        {
            get { return mLength; }
        }

        public override long Position
        {
            get
            {
                return mPosition;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Leftover bytes from ReadByte are served first. A call returns no more than the
            // buffered bytes even when count is larger. The buffer is dropped only once it is
            // empty, and then the socket is read.
            if (mReadBuf != null)
            {
                int num = Math.Min(count, mReadBuf.Count);

                if (num != 0)
                {
                    for (int i = 0; i < num; i++)
                    {
                        buffer[offset + i] = mReadBuf[i];
                    }

                    mReadBuf.RemoveRange(0, num);
                    return num;
                }

                mReadBuf = null;
            }

            return doRead(buffer, offset, count);
        }

        /// <summary>
        /// While ReadLine parses headers, one chunk may fetch 1024 bytes of which only 300 are
        /// header bytes; the other 724 stay in ReadBuf for later Read calls.
        /// </summary>
        public override int ReadByte()
        {
            if (ReadBuf.Count == 0)
            {
                var buf = new byte[1024];
                int num = doRead(buf, 0, buf.Length);

                if (num == 0)
                    return -1;

                ReadBuf.AddRange(buf.Take(num));
            }

            var ret = ReadBuf[0];
            ReadBuf.RemoveAt(0);
            return ret;
        }

        int doRead(byte[] buffer, int offset, int count)
        {
            for (; ;)
            {
                try
                {
                    // Once Length bytes have been received, reports end of stream without touching
                    // the socket.
                    if (mPosition == Length)
                    {
                        CloseDump();
                        return 0;
                    }
                    mSocket.Blocking = true;
                    // Never asks the socket for bytes past the message: with Length 500, position
                    // 480 and count 1024, at most 20 bytes are received.
                    count = (int)Math.Min(count, Length - mPosition);
                    // A return of 0 means the peer closed the connection, which is passed on as
                    // end of stream.
                    var ret = mSocket.Receive(buffer, offset, count, SocketFlags.None);
                    if (ret > 0)
                    {
                        Dump(buffer, ret);
                    }
                    else
                    {
                        CloseDump();
                    }
                    mPosition += ret;
                    mRetrys = 0;
                    return ret;
                }
                catch (SocketException ex)
                {
                    // Timeouts are retried while bytes are still due; the counter resets on each
                    // successful receive, so the third timeout in a row is rethrown, as is any
                    // other socket error at once.
                    if (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        ++mRetrys;
                        if (mRetrys < 3 && mPosition < Length)
                            continue;
                    }

                    throw;
                }
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            // The new length counts bytes already buffered as received: with 724 buffered and
            // value 1000, only 276 more bytes come from the socket.
            mPosition = 0;
            if (mReadBuf != null)
            {
                mPosition = mReadBuf.Count;
            }

            mLength = (int)value;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        List<byte> ReadBuf
        {
            get
            {
                if (mReadBuf == null)
                {
                    mReadBuf = new List<byte>(1024);
                }
                return mReadBuf;
            }
        }

        int mLength;
        int mPosition;
        int mRetrys;
        List<byte> mReadBuf;

        public string ReadLine()
        {
            var list = new List<byte>();

            byte last = 0;
            for (; ; )
            {
                // Reads up to CR LF and returns the UTF-8 text without it. Every CR byte is
                // dropped, while a bare LF does not end the line and is kept. End of stream before
                // CR LF throws IOException.
                int x = this.ReadByte();
                if (x == -1)
                    throw new IOException("unexpected stream end when parse Http header");

                if (last == Extensions.CR && x == Extensions.LF)
                {
                    var s = Extensions.HeaderEncoding.GetString(list.ToArray());
                    return s;
                }
                if (x != Extensions.CR)
                    list.Add((byte)x);
                last = (byte)x;
            }
        }
    }
}
