/*
 * Builds a function call with no arguments. Only "count" is accepted, giving DQExpression.Count();
 * any other name throws a syntax error at location (0, 0).
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class ZeroArgFunc
		:
		Func,
		IExpression
	{
		/* .Ctors */

		public ZeroArgFunc( string name )
			: base( name )
		{
		}

		/* .Methods */

		public IDQExpression Build( DqlContext context )
		{
			if ( ParserBase.NameEquals( "count", Name ) )
				return DQExpression.Count();

			throw new DqlSyntaxException( "函数名或者参数不正确'" + Name + "'。", new Location( 0, 0 ) );
		}
	}
}
