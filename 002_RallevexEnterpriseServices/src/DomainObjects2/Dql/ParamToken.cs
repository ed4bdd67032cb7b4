namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 参数表达式。
	/// </summary>
	internal sealed class ParamToken
		:
		IdentifierToken
	{
		/* .Ctors */

		public ParamToken( string param, Location location )
			: base( param, TokenType.Param, location )
		{
		}
	}
}
