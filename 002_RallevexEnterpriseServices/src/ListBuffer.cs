/*
 * A cursor over an array, or over a string's characters through CharBuffer, used for scanning.
 * Callers advance with Inc, peek ahead with TryGetNext, save Pos and rewind with RestorePos. They
 * cut out the span read since a saved position with SubList or GetString.
 */
using System;

namespace Rallevex.EnterpriseServices
{
	/// <summary>
	/// Tokenizer用来存储Script列表的信息
	/// </summary>
	internal class ListBuffer<T>
	{
		private int mIdx;
		private readonly T[] mBuf;

		public ListBuffer(T[] list) : this(list, 0)
		{
		}
		public ListBuffer(T[] list, int index)
		{
			mBuf = list;
			mIdx = index;
		}

		public T Current
		{
			get
			{
				return mBuf[mIdx];
			}
		}
		public T Last
		{
			get
			{
				return mBuf[mBuf.Length-1];
			}
		}
		public T CurrentOrLast
		{
			get
			{
				// At EOF, Current would index one past the end, so the last element is returned
				// instead.
				return EOF ? Last : Current;
			}
		}

		public int Remains
		{
			get
			{
				return mBuf.Length-mIdx;
			}
		}

		public T this[int index]
		{
			get
			{
				return mBuf[index];
			}
		}

        public bool TryGetNext(out T next)
        {
            // Peeks without moving the cursor; returns false when the cursor sits on the final
            // element.
            if (mIdx+1==mBuf.Length)
            {
                next = default(T);
                return false;
            }
            else
            {
                next = mBuf[mIdx + 1];
                return true;
            }
        }

		/// <summary>
		/// 到下一个位置
		/// </summary>
		/// <returns>位置是否有效</returns>
		public bool Inc()
		{
			// Returns false both when already at EOF and when this step lands on EOF. For example,
			// with 3 items at index 2, Inc moves to 3 and returns false.
			if (EOF)
				return false;
			++mIdx;
			if (EOF)
				return false;
			else
				return true;
		}
		public bool EOF
		{
			get
			{
				return mIdx == mBuf.Length;
			}
		}
		public int Pos
		{
			get
			{
				return mIdx;
			}
		}
		public void RestorePos(int pos)
		{
			mIdx = pos;
		}
		/// <summary>
		/// 取出从savedPos到当前位置（不含）的副本
		/// </summary>
		/// <param name="savedPos">从哪个位置</param>
		/// <returns></returns>
		public T[] SubList(int savedPos)
		{
			// Copies from savedPos up to mIdx, excluding mIdx: savedPos 1 with mIdx 4 gives the
			// elements at 1, 2 and 3.
			T[] result = new T[mIdx-savedPos];
			Array.Copy(mBuf, savedPos, result, 0, result.Length);
			return result;
		}
	}

	internal sealed class CharBuffer : ListBuffer<char>
	{
		public CharBuffer(string script) : base(script.ToCharArray())
		{
		}
		public string GetString(int savedPos)
		{
			return new string(SubList(savedPos));
		}
	}
}
