/*
 * A script tokenizer on top of TokenizerBase. Words matching reserved keywords become
 * SymbolTokens, true and false become value tokens, and all other words become identifiers. It
 * adds the punctuation . : [ ] { } to the symbols the base recognizes.
 */
using System.Text;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class Tokenizer : TokenizerBase
    {
        public Tokenizer(string script) : base(script)
        {
        }

        /// <summary>
        /// Starts at the word's first character and advances while letters, digits or underscores
        /// continue; Inc returns false at the end of input, which also stops the loop. Keyword
        /// matching is case-sensitive, so "If" is an identifier.
        /// </summary>
        protected override Token AsIdentifier()
        {
            int pos = mBuffer.Pos;

            while (mBuffer.Inc() && (char.IsLetterOrDigit(mBuffer.Current) || mBuffer.Current == '_'))
            {
            }

            string name = mBuffer.GetString(pos);
            switch (name)
            {
                case "if":
                    return AsSymbol(Symbol.If, pos);
                case "end":
                    return AsSymbol(Symbol.End, pos);
                case "else":
                    return AsSymbol(Symbol.Else, pos);
                case "true":
                    return Token.ValueToken(true, GetLocation(pos));
                case "false":
                    return Token.ValueToken(false, GetLocation(pos));
                case "error":
                    return AsSymbol(Symbol.Error, pos);
                case "for":
                    return AsSymbol(Symbol.For, pos);
                case "in":
                    return AsSymbol(Symbol.In, pos);
                case "break":
                    return AsSymbol(Symbol.Break, pos);
                case "continue":
                    return AsSymbol(Symbol.Continue, pos);
                case "nil":
                    return AsSymbol(Symbol.Nil, pos);
				case "and":
					return AsSymbol(Symbol.And, pos);
				case "or":
					return AsSymbol(Symbol.Or, pos);
                case "not":
                    return AsSymbol(Symbol.Not, pos);
                case "elif":
                    return AsSymbol(Symbol.Elif, pos);
                case "import":
                    return AsSymbol(Symbol.Import, pos);
                case "def":
                    return AsSymbol(Symbol.Def, pos);
                case "return":
                    return AsSymbol(Symbol.Return, pos);
                case "global":
                    return AsSymbol(Symbol.Global, pos);
                default:
                    return new IdentifierToken(name, GetLocation(pos));
            }
        }

        protected override bool AsSymbol(ref Token token)
        {
            // The base class's symbols are tried first; only characters it rejects reach this
            // switch, which returns false for any other character.
            if (base.AsSymbol(ref token))
            {
                return true;
            }

            switch (mBuffer.Current)
            {
                case '.':
                    token = AsSymbol(Symbol.Dot);
                    break;
                case ':':
                    token = AsSymbol(Symbol.Colon);
                    break;
                case '[':
                    token = AsSymbol(Symbol.BracketOpen);
                    break;
                case ']':
                    token = AsSymbol(Symbol.BracketClose);
                    break;
                case '{':
                    token = AsSymbol(Symbol.CurlyOpen);
                    break;
                case '}':
                    token = AsSymbol(Symbol.CurlyClose);
                    break;
                default:
                    return false;

            }
            return true;
        }

        /// <summary>
        /// Keyword tokens are located at the word's start position pos rather than at the buffer's
        /// current position.
        /// </summary>
        private SymbolToken AsSymbol(Symbol symbol, int pos)
        {
            return new SymbolToken(symbol, GetLocation(pos));
        }
    }
}
