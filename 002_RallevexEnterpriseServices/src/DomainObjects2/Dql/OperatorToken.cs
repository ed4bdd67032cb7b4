/*
 * Token for an operator. Value records which Operator the tokenizer matched, including operator
 * words such as "and" or "like".
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class OperatorToken
		:
		Token
	{
		/* .Fields */

		private readonly Operator mValue;

		/* .Ctors */

		public OperatorToken( Operator @operator, Location location )
			: base( TokenType.Operator, location )
		{
			this.mValue = @operator;
		}

		/* .Properties */

		public Operator Value
		{
			get { return this.mValue; }
		}
	}
}
