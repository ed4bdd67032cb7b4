/*
 * Shared lexer that splits a script into lines of tokens, each held in a ListBuffer, and appends a
 * final line holding only an Eof symbol. Line endings become '\n'. A line that starts with '#' is
 * skipped, a backslash followed by spaces and a newline continues the logical line, and lines
 * without tokens are dropped. Each token is tried as an identifier (built by the subclass's
 * AsIdentifier), a number, a quoted string, then a symbol. Locations are a line number plus an
 * offset from that line's start.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal abstract class TokenizerBase
    {
        protected CharBuffer mBuffer;
        protected int mLineNo;
        /// <summary>
        /// Buffer offset of the current line's first character; GetLocation subtracts it to get a
        /// column.
        /// </summary>
        int mLineStartPos;

        protected abstract Token AsIdentifier();

        protected TokenizerBase(string script)
        {
            // Only "\r\n" is normalized; a lone '\r' stays and is skipped as whitespace.
            mBuffer = new CharBuffer(script.Replace("\r\n", "\n"));
        }

        public ListBuffer<ListBuffer<Token>> Parse()
        {
            List<ListBuffer<Token>> result = new List<ListBuffer<Token>>();
            while (!mBuffer.EOF)
            {
                ListBuffer<Token> buf = ParseLine();
                if (!buf.EOF)
                {
                    result.Add(buf);
                }
            }
            result.Add(new ListBuffer<Token>(new Token[] { Token.Symbol(Symbol.Eof, new Location(mLineNo, 0)) }));
            return new ListBuffer<ListBuffer<Token>>(result.ToArray());
        }

        private ListBuffer<Token> ParseLine()
        {
            // '#' is a comment only as the first character of a line. After leading whitespace it
            // reaches doNextToken and is a syntax error.
            if (!mBuffer.EOF && mBuffer.Current == '#')
            {
                while (!mBuffer.EOF && mBuffer.Current != '\n')
                {
                    mBuffer.Inc();
                }
            }
            List<Token> line = new List<Token>();
            for (; ; )
            {
                if (mBuffer.EOF)
                {
                    mLineNo++;
                    break;
                }
                else if (mBuffer.Current == '\\')
                {
                    // After a backslash only spaces and a newline may follow. That newline is
                    // consumed and counted, but the loop goes on, so the next physical line's
                    // tokens join this one. A backslash before other text, or at the end of input,
                    // is a syntax error.
                    mBuffer.Inc();
                    if (SkipWhiteSpace())
                    {
                        if (mBuffer.Current == '\n')
                        {
                            OnNewLine();
                        }
                        else
                        {
                            throw new SyntaxException(ErrorCode.ParseError, "语法错误。", GetLocation(mBuffer.Pos));
                        }
                    }
                    else
                    {
                        throw new SyntaxException(ErrorCode.ParseError, "语法错误。", GetLocation(mBuffer.Pos));
                    }
                }
                else if (mBuffer.Current == '\n')
                {
                    OnNewLine();
                    break;
                }
                else if (Char.IsWhiteSpace(mBuffer.Current))
                {
                    mBuffer.Inc();
                }
                else
                    line.Add(doNextToken());
            }
            return new ListBuffer<Token>(line.ToArray());
        }

        /// <summary>
        /// Returns true on reaching a newline or non-space text, and false only at the end of
        /// input.
        /// </summary>
        private bool SkipWhiteSpace()
        {
            for (; ; )
            {
                if (mBuffer.EOF)
                {
                    return false;
                }
                else if (mBuffer.Current == '\n')
                {
                    return true;
                }
                else if (Char.IsWhiteSpace(mBuffer.Current))
                {
                    mBuffer.Inc();
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Consumes the newline and starts the next line at the character after it.
        /// </summary>
        private void OnNewLine()
        {
            mBuffer.Inc();
            mLineNo++;
            mLineStartPos = mBuffer.Pos;
        }

        /// <summary>
        /// A character that no candidate accepts, such as '.' alone or '!' without '=', is a syntax
        /// error at its position.
        /// </summary>
        private Token doNextToken()
        {
            Token token = null;
            if (AsIdentifier(ref token) || AsNumber(ref token) || AsString(ref token) || AsSymbol(ref token))
            {
                return token;
            }

            throw new SyntaxException(ErrorCode.ParseError, "语法错误。", GetLocation(mBuffer.Pos));
        }

        protected Location GetLocation(int pos)
        {
            return new Location(mLineNo, pos - mLineStartPos);
        }

        private bool AsIdentifier(ref Token token)
        {
            char ch = mBuffer.Current;
            if (ch == '_' || Char.IsLetter(ch))
            {
                token = AsIdentifier();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only a digit starts a number, so '-' always becomes a Sub symbol and a negative literal
        /// is lexed as Sub followed by a number.
        /// </summary>
        private bool AsNumber(ref Token token)
        {
            if (ScriptUtil.IsDigit(mBuffer.Current))
            {
                token = AsNumber();
                return true;
            }

            return false;
        }

        private bool AsString(ref Token token)
        {
            if (mBuffer.Current == '\"')
            {
                token = AsString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Two-character operators use one character of look-ahead. "==" is Equal and "=" is
        /// Assign, "&gt;=" and "&lt;=" win over their one-character forms, and both "&lt;&gt;" and
        /// "!=" become InEqual.
        /// </summary>
        protected virtual bool AsSymbol(ref Token token)
        {
            char nextChar;
            switch (mBuffer.Current)
            {
                case '=':
                    if (mBuffer.TryGetNext(out nextChar) && nextChar == '=')
                        token = AsTwoCharSymbol(Symbol.Equal);
                    else
                        token = AsSymbol(Symbol.Assign);
                    return true;
                case '+':
                    token = AsSymbol(Symbol.Plus);
                    return true;
                case '*':
                    token = AsSymbol(Symbol.Mul);
                    return true;
                case '/':
                    token = AsSymbol(Symbol.Div);
                    return true;
                case '-':
                    token = AsSymbol(Symbol.Sub);
                    return true;
                case '(':
                    token = AsSymbol(Symbol.ParenOpen);
                    return true;
                case ')':
                    token = AsSymbol(Symbol.ParenClose);
                    return true;
                case ',':
                    token = AsSymbol(Symbol.Comma);
                    return true;
                case '>':
                    if (mBuffer.TryGetNext(out nextChar) && nextChar == '=')
                        token = AsTwoCharSymbol(Symbol.GreaterOrEqual);
                    else
                        token = AsSymbol(Symbol.GreaterThan);
                    return true;
                case '<':
                    if (mBuffer.TryGetNext(out nextChar))
                    {
                        if (nextChar == '=')
                            token = AsTwoCharSymbol(Symbol.LessOrEqual);
                        else if (nextChar == '>')
                            token = AsTwoCharSymbol(Symbol.InEqual);
                        else
                        {
                            token = AsSymbol(Symbol.LessThan);
                        }
                    }
                    else
                        token = AsSymbol(Symbol.LessThan);
                    return true;
                case '!':
                    if (mBuffer.TryGetNext(out nextChar) && nextChar == '=')
                    {
                        token = AsTwoCharSymbol(Symbol.InEqual);
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// A backslash makes the next character literal, so the text "a\"b" gives a"b and "\n"
        /// gives just n. A raw newline inside quotes is kept but does not advance the line count.
        /// The token is located at the opening quote, and a missing closing quote is an error at
        /// the end of input.
        /// </summary>
        private Token AsString()
        {
            int start = mBuffer.Pos;
            StringBuilder sb = new StringBuilder();

            bool inBackSlash = false;
            while (mBuffer.Inc())
            {
                char ch = mBuffer.Current;
                if (!inBackSlash)
                {
                    switch (ch)
                    {
                        case '\\':
                            inBackSlash = true;
                            break;
                        case '\"':
                            mBuffer.Inc();
                            return Token.ValueToken(sb.ToString(), GetLocation(start));
                        default:
                            sb.Append(ch);
                            break;
                    }
                }
                else
                {
                    inBackSlash = false;
                    sb.Append(ch);
                }
            }

            throw new SyntaxException(ErrorCode.ParseError, "字符串格式错误，缺少'\"'。", GetLocation(mBuffer.Pos));
        }

        /// <summary>
        /// A malformed number such as "1.2.3" is a syntax error at its start.
        /// </summary>
        private Token AsNumber()
        {
            // Scanning stops at the first character that is neither a digit nor '.', so "12.5abc"
            // gives 12.5 followed by an identifier.
            int start = mBuffer.Pos;
            decimal value;
            while (mBuffer.Inc() && (ScriptUtil.IsDigit(mBuffer.Current) || mBuffer.Current == '.')) ;
            if (!decimal.TryParse(mBuffer.GetString(start), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                NumberFormatInfo.InvariantInfo, out value))
            {
                throw new SyntaxException(ErrorCode.ParseError, "语法错误。", GetLocation(start));
            }
            return Token.ValueToken(value, GetLocation(start));
        }

        /// <summary>
        /// Consumes both characters and locates the token at the first of them.
        /// </summary>
        private Token AsTwoCharSymbol(Symbol symbol)
        {
            mBuffer.Inc();
            mBuffer.Inc();
            return new SymbolToken(symbol, GetLocation(mBuffer.Pos - 2));
        }

        /// <summary>
        /// Subclasses can use this from an AsSymbol override to emit their own one-character
        /// symbols.
        /// </summary>
        protected Token AsSymbol(Symbol symbol)
        {
            mBuffer.Inc();
            return new SymbolToken(symbol, GetLocation(mBuffer.Pos - 1));
        }
    }
}
