/*
 * Token for a reserved word. Value is the Keyword whose number equals the word's index in the
 * tokenizer's keyword table.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class KeywordToken
		:
		Token
	{
		/* .Fields */

		private readonly Keyword mValue;

		/* .Ctors */

		public KeywordToken( Keyword key, Location location )
			: base( TokenType.Keyword, location )
		{
			this.mValue = key;
		}

		/* .Properties */

		public Keyword Value
		{
			get { return this.mValue; }
		}
	}
}
