/*
 * A token carrying one Symbol for a keyword or a punctuation mark. Parsers check Type ==
 * TokenType.Symbol before casting and comparing Value.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class SymbolToken : Token
    {
        private readonly Symbol mValue;
        public SymbolToken(Symbol symbol, Location location)
            : base(TokenType.Symbol, location)
        {
            mValue = symbol;
        }

        public Symbol Value
        {
            get
            {
                return mValue;
            }
        }

        public override string ToString()
        {
            return "Symbol token: " + Value;
        }
    }
}
