/*
 * Write-only, non-seekable stream that sends each Write straight to a socket. Length, Position,
 * Seek, SetLength and Read throw NotSupportedException. Flush does nothing because no bytes are
 * buffered here.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Rallevex.Utils.Net
{
    public class HttpWriteStream : Stream
    {
        readonly Socket mSocket;

        public HttpWriteStream(Socket socket)
        {
            mSocket = socket;
            // 30 * 1000 ms gives a 30-second limit; a Send blocked longer than that throws
            // SocketException.
            mSocket.SendTimeout = 30 * 1000;
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            mSocket.Send(buffer, offset, count, SocketFlags.None);
        }
    }
}
