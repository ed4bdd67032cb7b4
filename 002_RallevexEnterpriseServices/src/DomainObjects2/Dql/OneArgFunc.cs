/*
 * Builds a one-argument function call. The argument is converted first, and then the name is
 * matched against a fixed set of aggregate and scalar functions, each mapped to its DQExpression
 * factory.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 带有一个参数的函数。
	/// </summary>
	internal sealed class OneArgFunc
		:
		Func,
		IExpression
	{
		/* .Fields */

		private readonly IExpression mArg;

		/* .Ctors */

		public OneArgFunc( string name, IExpression arg )
			: base( name )
		{
			this.mArg = arg;
		}

		/* .Properties */

		public IExpression Arg
		{
			get { return this.mArg; }
		}

		/* .Methods */

		public IDQExpression Build( DqlContext context )
		{
			IDQExpression arg = BuildArg( context );

			// A null argument returns null before the name is checked, so even an unknown name
			// does not throw in that case.
			if ( arg == null )
				return null;

			if ( ParserBase.NameEquals( "count", Name ) )
				return DQExpression.Count( arg, false );

			if ( ParserBase.NameEquals( "sum", Name ) )
				return DQExpression.Sum( arg );

			if ( ParserBase.NameEquals( "max", Name ) )
				return DQExpression.Max( arg );
			
			if ( ParserBase.NameEquals( "min", Name ) )
				return DQExpression.Min( arg );

			if ( ParserBase.NameEquals( "avg", Name ) )
				return DQExpression.Avg( arg );
			
			if ( ParserBase.NameEquals( "nullifzero", Name ) )
				return DQExpression.NullIfZero( arg );

			if ( ParserBase.NameEquals( "len", Name ) )
				return DQExpression.Len( arg );

			// A name that matches no entry throws, with location (0, 0) because the node keeps no
			// source position.
			throw new DqlSyntaxException( "不认识的函数名'" + Name + "'或者参数数量不正确。", new Location( 0, 0 ) );
		}

		private IDQExpression BuildArg( DqlContext context )
		{
			return Arg.Build( context );
		}
	}
}
