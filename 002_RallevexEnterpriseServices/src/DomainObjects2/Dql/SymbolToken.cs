/*
 * Token for punctuation. Value is the Symbol the tokenizer matched, such as a comma or a dot.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class SymbolToken
		:
		Token
	{
		/* .Fields */

		private readonly Symbol mValue;

		/* .Ctors */

		public SymbolToken( Symbol symbol, Location location )
			: base( TokenType.Symbol, location )
		{
			this.mValue = symbol;
		}

		/* .Properties */

		public Symbol Value
		{
			get { return this.mValue; }
		}
	}
}
