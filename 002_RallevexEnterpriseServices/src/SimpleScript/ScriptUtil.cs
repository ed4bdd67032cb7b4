/*
 * Helpers that the script parsers use to test and consume tokens from a ListBuffer<Token> cursor.
 * The Is* methods consume a token only when it matches and otherwise return false, leaving the
 * position unchanged. The As* methods consume or throw a SyntaxException located at the current
 * token, or at the last token once the buffer is exhausted. ParseList runs comma-separated lists
 * up to a closing symbol, and SymbolToString renders symbols for those error messages.
 */
using System;
using System.Text;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal static class ScriptUtil
    {
        public static bool IsDigit(char ch)
        {
            return ch >= '0' && ch <= '9';
        }
        /// <summary>
        /// Consumes the current token only when it is the symbol op. On a mismatch or at end of
        /// buffer the position stays put, so a caller can try other alternatives on the same token.
        /// </summary>
        public static bool IsSymbol(ListBuffer<Token> list, Symbol op)
        {
            if (list.EOF)
                return false;
            if (list.Current.Type == TokenType.Symbol && ((SymbolToken)list.Current).Value == op)
            {
                list.Inc();
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns the identifier's name and advances past it. At end of buffer there is no current
        /// token, so the error is placed at list.Last.
        /// </summary>
        public static String AsIdentify(ListBuffer<Token> list)
        {
            if (list.EOF)
                throw new SyntaxException(ErrorCode.ParseError, "期望标识符。", list.Last.Location);
            var token = list.Current as IdentifierToken;

            if (token != null)
            {
                list.Inc();
                return token.Value;
            }

            throw new SyntaxException(ErrorCode.ParseError, "期望标识符。", list.Current.Location);
        }
        public static void AsSymbol(ListBuffer<Token> list, Symbol symbol)
        {
            if (list.EOF)
                throw new SyntaxException(ErrorCode.ParseError, "期望'" + SymbolToString(symbol) + "'。", list.Last.Location);
            if (list.Current.Type == TokenType.Symbol && ((SymbolToken)list.Current).Value == symbol)
                list.Inc();
            else
                throw new SyntaxException(ErrorCode.ParseError, "期望'" + SymbolToString(symbol) + "'。", list.Current.Location);
        }
        /// <summary>
        /// Built once during type initialization and indexed by the numeric value of the Symbol
        /// enum.
        /// </summary>
        private static readonly string[] SymbolNames = GenSymbolNames();
        /// <summary>
        /// Falls back to the enum member's name when the slot is null or the value lies outside the
        /// table. For example, Symbol.Dot has no entry, so it yields op.ToString().
        /// </summary>
        public static string SymbolToString(Symbol op)
        {
            try
            {
                var result = SymbolNames[(int)op];

                if (result == null)
                {
                    return op.ToString();
                }

                return result;
            }
            catch (IndexOutOfRangeException)
            {
                return op.ToString();
            }
        }
        private static string[] GenSymbolNames()
        {
            // Only the symbols assigned below get a printable form. The size 38 must exceed each
            // of their enum values, or the assignment throws while the static field initializes.
            var result = new string[38];
            result[(int)Symbol.BracketOpen] = "[";
            result[(int)Symbol.BracketClose] = "]";
            result[(int)Symbol.ParenOpen] = "(";
            result[(int)Symbol.ParenClose] = ")";
            result[(int)Symbol.In] = "in";
            result[(int)Symbol.End] = "end";
            result[(int)Symbol.Comma] = ",";
            result[(int)Symbol.Colon] = ":";
            result[(int)Symbol.CurlyClose] = "}";

            return result;
        }
        public static bool Contains(Symbol[] arr, Symbol val)
        {
            foreach (Symbol s in arr)
            {
                if (val == s) return true;
            }
            return false;
        }
        /// <summary>
        /// Reads identifiers joined by dots, for example tokens a . b . c give "a.b.c". A dot with
        /// no identifier after it makes the next AsIdentify throw.
        /// </summary>
        public static string AsDotedIdentify(ListBuffer<Token> list)
        {
            var sb = new StringBuilder();
            sb.Append(AsIdentify(list));
            while (true)
            {
                if (IsSymbol(list, Symbol.Dot))
                {
                    sb.Append(".");
                }
                else break;
                sb.Append(AsIdentify(list));
            }

            return sb.ToString();
        }
        /// <summary>
        /// Fills initializer through action and returns the same object. An immediate end symbol
        /// gives an empty list. After each element either a comma or the end symbol must follow,
        /// and a comma directly before the end is accepted because the loop top checks for end
        /// again. For example, "a, b)" calls action twice. Running out of tokens throws a
        /// missing-end error.
        /// </summary>
        public static T ParseList<T>(T initializer, ListBuffer<Token> list, Symbol end, Action<T, ListBuffer<Token>> action)
        {
            while (!list.EOF)
            {
                if (IsSymbol(list, end))
                    return initializer;

                action(initializer, list);

                if (!IsSymbol(list, Symbol.Comma))
                {
                    if (IsSymbol(list, end))
                    {
                        return initializer;
                    }

                    throw new SyntaxException(ErrorCode.ParseError, "缺少','或者'" + SymbolToString(end) + "'。", list.Last.Location);
                }
            }

            throw new SyntaxException(ErrorCode.ParseError, "缺少'" + SymbolToString(end) + "'。", list.Last.Location);
        }
    }
}
