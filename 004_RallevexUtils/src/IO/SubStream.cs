/*
 * Presents a window onto another stream, starting at that stream's position when the SubStream is
 * built, with local position 0 mapped to that offset. Given a length, the window has a fixed
 * capacity, and seeks or writes past it throw. Without one, the capacity is long.MaxValue and the
 * window runs to the end of the underlying stream. Reads and writes use the underlying stream's
 * current position without seeking first, so it should be moved only through this wrapper while
 * mPosition tracks the local offset. Disposing hands this instance to the optional callback.
 */
using System;
using System.IO;
using System.Linq;

using MMath = System.Math;

namespace Rallevex.Utils.IO
{
    public class SubStream : Stream
    {
        public override bool CanRead
        {
            get { return mStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return mStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return mStream.CanWrite; }
        }

        public override void Flush()
        {
            mStream.Flush();
        }

        public override long Length
        {
            get
            {
                // In limited mode Length is the fixed capacity; otherwise it is what lies after
                // the start, e.g. a 1000-byte stream opened at 200 gives 800.
                if (LimitedMode)
                {
                    return mCapacity;
                }
                else
                    return MMath.Min(mStream.Length - mStartPos, mCapacity);
            }
        }

        private bool LimitedMode
        {
            get
            {
                // long.MaxValue is the capacity the constructors pass when no length is given.
                return mCapacity != long.MaxValue;
            }
        }

        public override long Position
        {
            get
            {
                return mPosition;
            }
            set
            {
                Seek(value, SeekOrigin.Begin);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Clamps the request to what is left in the window: with Length 100, Position 90 and
            // count 50, at most 10 bytes are read.
            long len = MMath.Min(Length - Position, count);
            if (len > int.MaxValue)
                throw new RallevexLibException("Internal error: SubStream can not reading " + count + " bytes at once");

            var ret = mStream.Read(buffer, offset, (int)len);

            // The underlying Read may return fewer bytes than requested, so only the actual count
            // advances the position.
            mPosition += ret;
            return ret;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Begin uses offset as is, while Current and End add the local position or length;
            // e.g. End with offset -4 on Length 100 targets 96.
            long pos = 0;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    break;
                case SeekOrigin.Current:
                    pos = Position;
                    break;
                case SeekOrigin.End:
                    pos = Length;
                    break;
                default:
                    throw new RallevexLibException("Internal error: 5c431124-f4c2-4127-9329-1406a28e8212");
            }

            var localPos = offset + pos;

            // Only limited mode checks the upper bound; seeking exactly to Length is allowed.
            if (LimitedMode)
            {
                if (localPos > Length)
                {
                    throw new RallevexLibException("[SubStream] Seek超出了边界 ({0}/{1})", localPos, Length);
                }
            }

            // Converts the local target to an absolute offset, seeks there and maps the result
            // back, so mPosition matches the underlying stream.
            return mPosition = mStream.Seek(localPos + mStartPos, SeekOrigin.Begin) - mStartPos;
        }

        public override void SetLength(long value)
        {
            // The value is window-relative, so the underlying stream is sized to start plus value;
            // the capacity itself does not change.
            mStream.SetLength(value + mStartPos);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (LimitedMode)
            {
                // In limited mode a write that would run past the capacity fails before any byte
                // is written; unlimited mode can grow the underlying stream.
                if (count > Length - Position)
                    throw new ArgumentException(string.Format("[SubStream] 剩余的空间({0})不足，写入{1}字节失败", Length - Position, count), "count");
            }

            mStream.Write(buffer, offset, count);

            mPosition += count;
        }

        protected override void Dispose(bool disposing)
        {
            // Hands this instance to the onDispose callback through ESafeCall; nothing here closes
            // mStream.
            mOnDispose.ESafeCall(this);
            base.Dispose(disposing);
        }

        public SubStream(Stream stream)
            : this(stream, null)
        {
        }

        public SubStream(Stream stream, Action<SubStream> onDispose)
            : this(stream, long.MaxValue, onDispose)
        {
        }

        public SubStream(Stream stream, long len)
            : this(stream, len, null)
        {
        }

        public SubStream(Stream stream, long len, Action<SubStream> onDispose)
        {
            mStream = stream;
            // The window starts wherever the underlying stream is now, so position it before
            // constructing.
            mStartPos = stream.Position;
            mCapacity = len;
            mOnDispose = onDispose;

            //如果是有限制的子Stream，那么被限制的子Stream的容量必须足够
            PCheck.Assert(!LimitedMode || !(stream.Length < mStartPos + len));
        }

        readonly Stream mStream;
        readonly long mStartPos;
        readonly long mCapacity;
        long mPosition;
        readonly Action<SubStream> mOnDispose;
    }
}
