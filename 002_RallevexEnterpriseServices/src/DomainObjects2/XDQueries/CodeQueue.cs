/*
 * Cursor over a fixed character array: reads move a head index forward, Rollback moves it back,
 * and Index reports it for error messages. The Try variants turn the array's out-of-range
 * exception at the end of the text into a false result with '\0'.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    sealed class CodeQueue
    {
        public CodeQueue( string code )
        {
            mBuf = code.ToCharArray();
        }

        public bool  TryDequeue(out char ch)
        {
            try
            {
                ch = Dequeue();
                return true;
            }
            catch (System.IndexOutOfRangeException)
            {
                ch = '\0';
                return false;
            }
        }

        /// <summary>
        /// There is no bounds check here: past the end, the array access throws
        /// IndexOutOfRangeException, which the Try methods and Dequeue(string) rely on.
        /// </summary>
        public char  Dequeue()
        {
            return mBuf[mHead++];
        }

        /// <summary>
        /// Like Dequeue, but the end of the text becomes the library exception built by Error with
        /// the given message.
        /// </summary>
        public char  Dequeue(string errMsg)
        {
            char ch;
            if (TryDequeue(out ch))
                return ch;
            else
                throw Error(errMsg);
        }

        public void  Skip()
        {
            ++mHead;
        }

        public void  SkipWhiteSpaces()
        {
            while (mHead < mBuf.Length)
            {
                if (! char.IsWhiteSpace(mBuf[mHead]))
                    break;
                ++mHead;
            }
        }

        public char  Peek()
        {
            return mBuf[mHead];
        }
        public bool  TryPeek(out char ch)
        {
            try
            {
                ch = Peek();
                return true;
            }
            catch (System.IndexOutOfRangeException)
            {
                ch = '\0';
                return false;
            }
        }

        /// <summary>
        /// Steps back one character only, so it is meant for use right after a successful Dequeue,
        /// as SkipNextEqual does.
        /// </summary>
        public void  Rollback()
        {
            --mHead;
        }

        private readonly char[] mBuf;
        private int mHead;

        public  int  Index
        {
            get { return mHead; }
        }

        public  System.Exception  Error(string errMsg)
        {
            return new RallevexLibException(errMsg + "相关位置：" + Index);
        }
    }
}
