namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A token of a script line; the same shape as the Dql token, with the script's own token kinds.
    /// </summary>
    internal abstract class Token
    {
        private readonly TokenType mType;
        private readonly Location mLocation;

        protected Token(TokenType type, Location location)
        {
            mType = type;
            mLocation = location;
        }

        public TokenType Type
        {
            get { return mType; }
        }

        public Location Location
        {
            get { return mLocation; }
        }

        public static Token Symbol(Symbol symbol, Location location)
        {
            return new SymbolToken(symbol, location);
        }

        public static Token ValueToken(object val, Location location)
        {
            return new ValueToken(val, location);
        }

        public static Token Identifier(string val, Location location)
        {
            return new IdentifierToken(val, location);
        }
    }
}
