using System;
using Rallevex.Drawing;
using Rallevex.EnterpriseServices.SimpleScript;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// 词法分析处理类
    /// </summary>
    internal sealed class Tokenizer : TokenizerBase
    {
        public Tokenizer(string script) : base(script) { }

        /// <summary>
        /// Reads letters, digits and underscores that follow the first character, which the base
        /// class has already checked.
        /// </summary>
        private string GetString()
        {
            int start = mBuffer.Pos;
            while (mBuffer.Inc() && (Char.IsLetterOrDigit(mBuffer.Current) || mBuffer.Current == '_')) ;
            return mBuffer.GetString(start);
        }

        protected override Token AsIdentifier()
        {
            int pos = mBuffer.Pos;
            string str = GetString();
            int x, y;
            if (AsCellRef(str, out x, out y, pos))
            {
                // A colon right after an address must be followed by a second address; anything
                // else there is a syntax error, not an identifier.
                if (!mBuffer.EOF && mBuffer.Current == ':')
                {
                    int x2, y2;
                    if (mBuffer.Inc() && AsCellRef(GetString(), out x2, out y2, pos))
                        return new MatrixRefToken(Rect.IncludingRightBottom(x, y, x2, y2), new Location(0, pos));
                    throw new SyntaxException(ErrorCode.ParseError, "数组引用格式错误，':'后面缺少地址。", new Location(0, pos));
                }
                return new CellRefToken(new Point(x, y), new Location(0, pos));
            }
            return Token.Identifier(str, new Location(0, pos));
        }

        /// <summary>
        /// Maps a letter of either case to 0 for 'a' through 25 for 'z'; any other character fails.
        /// </summary>
        private static bool TryGetCharIndex(char ch, out int idx)
        {
            idx = Char.ToLowerInvariant(ch) - 'a';
            return idx >= 0 && idx < (int)('z' - 'a' + 1);
        }

        /// <summary>
        /// One or two letters give a zero-based column and the following digits a zero-based row.
        /// For example, "c5" is (2, 4), and "ab12" is column (0 + 1) * 26 + 1 = 27, row 11. Text
        /// that is too short, has no digits, or has a non-digit after the letters returns false. A
        /// row of 0 or a row too large for int throws instead.
        /// </summary>
        internal static bool AsCellRef(string s, out int idx1, out int idx2, int pos)
        {
            idx1 = idx2 = 0;
            if (s.Length < 2) return false;
            else
            {
                int idx_0, idx_1;
                if (!TryGetCharIndex(s[0], out idx_0))
                    return false;
                int currPos;
                if (TryGetCharIndex(s[1], out idx_1))
                {
                    currPos = 2;
                    idx1 = (idx_0 + 1) * ('z' - 'a' + 1) + idx_1;
                }
                else
                {
                    currPos = 1;
                    idx1 = idx_0;
                }
                if (currPos == s.Length)
                    return false;
                int idx;
                for (idx = currPos; idx < s.Length; idx++)
                {
                    if (!ScriptUtil.IsDigit(s[idx]))
                        return false;
                }

                try
                {
                    idx2 = int.Parse(s.Substring(currPos)) - 1;
                    if (idx2 < 0)
                        throw new SyntaxException(ErrorCode.ParseError, "单元格引用'" + s + "'，超出了范围", new Location(0, pos));
                }
                catch (OverflowException)
                {
                    throw new SyntaxException(ErrorCode.ParseError, "单元格引用'" + s + "'，超出了范围", new Location(0, pos));
                }

                return true;
            }
        }
    }
}
