/*
 * Builds a path string by joining segments with a single separator character, starting from an
 * optional prefix.
 */
using System.Linq;
using System.Text;

namespace Rallevex.Utils.IO
{
    public class PathBuilder
    {
        protected readonly char mSep;
        protected readonly StringBuilder mBuffer;

        public PathBuilder(char sep = '/', string prefix = "")
        {
            mSep = sep;
            mBuffer = new StringBuilder(prefix);
        }

        public override string ToString()
        {
            return mBuffer.ToString();
        }

        /// <summary>
        /// Empty segments are ignored and a null one throws. A segment that starts with the
        /// separator discards everything so far, prefix included: prefix "a", then "b", then "/c"
        /// gives "a/b" and then "/c".
        /// </summary>
        public void Append(string s)
        {
            if (s.Length != 0)
            {
                if (s[0] == mSep)
                {
                    mBuffer.Clear();
                } else
                {
                    if (mBuffer.Length !=0 && mBuffer[mBuffer.Length-1] != mSep)
                    {
                        mBuffer.Append(mSep);
                    }
                }
                mBuffer.Append(s);
            }
        }

        public void Appends(params string[] strs)
        {
            foreach (var s in strs)
            {
                Append(s);
            }
        }
    }
}
