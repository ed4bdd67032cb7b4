/*
 * Carries an identifier's text, set once at construction and read back through Value.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
  internal class IdentifierToken : Token
  {
    private readonly string mValue;

    public IdentifierToken(string val, Location location) : this(val, TokenType.Identifier, location)
    {
    }

    /// <summary>
    /// Protected so subclasses can store text under a token type other than Identifier.
    /// </summary>
    protected IdentifierToken(string val, TokenType tokenType, Location location) : base(tokenType, location)
    {
      this.mValue = val;
    }

    public string Value
    {
      get
      {
        return this.mValue;
      }
    }
  }
}
