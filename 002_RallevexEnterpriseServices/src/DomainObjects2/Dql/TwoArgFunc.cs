/*
 * Builds a two-argument function call. Both arguments are converted, a null from either gives
 * null, and then the name selects DateDiff, DateToChar or IfNull.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class TwoArgFunc
		:
		Func,
		IExpression
	{
		/* .Fields */

		private readonly IExpression mArg1;
		private readonly IExpression mArg2;

		/* .Ctors */

		public TwoArgFunc( string name, IExpression arg1, IExpression arg2 )
			: base( name )
		{
			this.mArg1 = arg1;
			this.mArg2 = arg2;
		}

		/* .Properties */

		public IExpression Arg1
		{
			get { return this.mArg1; }
		}

		public IExpression Arg2
		{
			get { return this.mArg2; }
		}

		/* .Methods */

		public IDQExpression Build( DqlContext context )
		{
			IDQExpression arg1 = Arg1.Build( context );

			if ( arg1 == null )
				return null;

			IDQExpression arg2 = Arg2.Build( context );

			if ( arg2 == null )
				return null;

			// DateDiff always counts in the "day" unit.
			if ( ParserBase.NameEquals( "DateDiff", Name ) )
				return DQExpression.DateDiff( arg1, arg2, "day" );

			// DateToChar reads its format from the raw second argument rather than from the
			// converted arg2.
			if ( ParserBase.NameEquals( "DateToChar", Name ) )
				return DQExpression.DateToChar( ParseDateFormat( Arg2 ), arg1 );

			if ( ParserBase.NameEquals( "IfNull", Name ) )
				return DQExpression.IfNull( arg1, arg2 );

			// An unmatched name throws, with location (0, 0) because the node stores no position.
			throw new DqlSyntaxException( "不认识的函数名'" + Name + "'或者参数数量不正确。", new Location( 0, 0 ) );
		}

		private static DateFormat ParseDateFormat( IExpression arg )
		{
			// The second argument must be a ValueRef holding a string; the string is matched to a
			// DateFormat member ignoring case, so "yyyy" and "YYYY" pick the same member.
			ValueRef valueRef = (ValueRef)arg;
			string str = (string)valueRef.Value;
			
			return (DateFormat)Enum.Parse( typeof( DateFormat ), str, true );
		}
	}
}
