namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A name: a variable, a function, a type or a member.
    /// </summary>
    internal sealed class IdentifierToken : Token
    {
        private readonly string mValue;

        public IdentifierToken(string val, Location location)
            : base(TokenType.Identifier, location)
        {
            mValue = val;
        }

        public string Value
        {
            get { return mValue; }
        }

        public override string ToString()
        {
            return "Identifier token: " + Value;
        }
    }
}
