/*
 * Helpers for sheet addresses; CellAddrToString turns a zero-based point into column letters plus
 * a one-based row, the reverse of Tokenizer.AsCellRef.
 */
using System;
using Rallevex.Drawing;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Calc
{
    internal static class Util
    {
        /// <summary>
        /// Splits into at most len parts and drops empty entries.
        /// </summary>
        public static string[] Split(string s, char ch, int len)
        {
            return s.Split(new char[] { ch }, len, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string ToColChar(int index)
        {
            PCheck.Assert(index >= 0 && index < 'z' - 'a' + 1);
            return new string((char)(index + 'a'), 1);
        }

        public static string CellAddrToString(Point p)
        {
            return ColIndexToString(p.X) + (p.Y + 1);
        }

        /// <summary>
        /// Columns below 26 use one letter, and those below 27 * 26 = 702 use two. For example, 27
        /// gives 27 / 26 - 1 = 0 and 27 % 26 = 1, so "ab", while 701 gives "zz"; higher columns
        /// throw.
        /// </summary>
        private static string ColIndexToString(int col)
        {
            if (col < 'z' - 'a' + 1)
                return ToColChar(col);
            if (col < ('z' - 'a' + 2) * ('z' - 'a' + 1))
                return ToColChar(col / ('z' - 'a' + 1) - 1) + ToColChar(col % ('z' - 'a' + 1));
            throw new RallevexLibException("只支持到ZZ列");
        }
    }
}
