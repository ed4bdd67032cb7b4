/*
 * Token carrying a literal value the tokenizer has already converted, such as a number, string,
 * true, false or DBNull.Value, along with its location.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 实例值。
	/// </summary>
	internal sealed class InstanceValueToken
		:
		Token
	{
		/* .Fields */

		private readonly object mVal;

		/* .Ctors */

		public InstanceValueToken( object val, Location location )
			: base( TokenType.InstanceValue, location )
		{
			this.mVal = val;
		}

		/* .Properties */

		public object Value
		{
			get { return this.mVal; }
		}
	}
}
