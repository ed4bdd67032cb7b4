/*
 * Parses a DQL select statement from a token list into a single SelectStatement. ParseAsSubQuery
 * reads the clauses in a fixed order: select, distinct, columns, from with joins, where, group by,
 * having, order by and limit. Each optional clause checks for its keyword and returns when the
 * keyword is absent. Every expression goes to a new ExprParser over the same Tokens, and class
 * names are resolved to Types through a static cache shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Rallevex.Utils;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class StatParser
		:
		ParserBase
	{
		/* .Fields */
		
		private static readonly ConcurrentDictionary<string, Type> mTypeCache = new ConcurrentDictionary<string, Type>();
		/// <summary>
		/// The one statement that every Parse method fills in, so each StatParser instance produces
		/// one statement.
		/// </summary>
		private readonly SelectStatement mSelectStatement;

		/* .Ctors */

		public StatParser( ListBuffer<Token> tokenList )
			: base( tokenList )
		{
			this.mSelectStatement = new SelectStatement();
		}

		/* .Methods */

		/// <summary>
		/// 解析。
		/// </summary>
		public SelectStatement ParseAsSubQuery()
		{
			// select [distinct]
			// [from [ { left | right } join]
			// [where]
			// [group by]
			// [having]
			// [order by]
			// [limit]
			ExpectedKeyword( Keyword.Select );
			// The order of these calls is the order the clauses must appear in, because each step
			// only looks for its own keyword at the current token.
			ParseDistinct();
			ParseColumns();
			ParseFrom();
			ParseWhere();
			ParseGroupBy();
			ParseHaving();
			ParseOrderBy();
			ParseRange();

			return mSelectStatement;
		}

		private void ParseRange()
		{
			// range := 'limit' expr [ 'offset' expr ]
			if ( !IsKeyword( Keyword.Limit ) )
				return;

			// For "limit 10 offset 20", first is 10 and second is 20, and RangePart receives (20,
			// 10); without offset its first argument is null.
			IExpression first = ParseExpr();

			IExpression second;
			if ( IsKeyword( Keyword.Offset ) )
				second = ParseExpr();
			else
			{
				second = null;
			}

			mSelectStatement.Range = new RangePart( second, first );
		}

		private void ParseDistinct()
		{
			if ( IsKeyword( Keyword.Distinct ) )
				mSelectStatement.Distinct = true;
		}

		public SelectStatement Parse()
		{
			SelectStatement ret = ParseAsSubQuery();
			// Parse also requires the end-of-statement token, whereas ParseAsSubQuery stops after
			// the clauses so an enclosing parser can continue.
			ExpectedEol();
			return ret;
		}

		private void ParseGroupBy()
		{
			// group_by := 'GROUP' 'BY' [ expr { expr } ]
			if ( !IsKeyword( Keyword.Group ) )
				return;

			ExpectedKeyword( Keyword.By );

			// The do-while requires at least one expression after "group by"; each comma adds
			// another.
			do
			{
				IExpression expr = ParseExpr();
				mSelectStatement.GroupBy.Expressions.Add( expr );
			} while ( IsSymbol( Symbol.Comma ) );
		}

		private void ParseHaving()
		{
			if ( IsKeyword( Keyword.Having ) )
				mSelectStatement.Having = ParseExpr();
		}

		private void ParseOrderBy()
		{
			// order_by : 'order' 'by' [ expr [ 'asc' | 'desc' ] { expr [ 'asc' | 'desc' ] } ]
			if ( !IsKeyword( Keyword.Order ) )
				return;

			ExpectedKeyword( Keyword.By );

			do
			{
				IExpression expr = ParseExpr();

				bool descending = ParseIsDesc();

				mSelectStatement.OrderBy.Expressions.Add( new OrderByExpr( expr, descending ) );
			} while ( IsSymbol( Symbol.Comma ) );
		}

		private bool ParseIsDesc()
		{
			// With neither keyword, TryKeyword yields Nak, so a missing direction sorts ascending.
			Keyword keyword = TryKeyword( Keyword.Asc, Keyword.Desc );

			switch ( keyword )
			{
				case Keyword.Nak:
				case Keyword.Asc:

					return false;

				case Keyword.Desc:

					return true;
			}
			throw new RallevexLibException( "internal error: 3a1b6ba1-e8b7-4c39-a0ca-aa235edb030d " + keyword );
		}

		private void ParseWhere()
		{
			if ( IsKeyword( Keyword.Where ) )
				mSelectStatement.Where = ParseExpr();
		}

		private IExpression ParseExpr()
		{
			// A fresh ExprParser is built for each expression, sharing this parser's Tokens
			// buffer.
			ExprParser exprParser = new ExprParser( Tokens );
			return exprParser.Parse();
		}

		private void ParseFrom()
		{
			// from_statement := 'from' JoinAlias { join_statement }
			JoinAlias first = ParseJoinAlias();
			mSelectStatement.From = new FromPart( first );

			JoinPart part;
			// Joins are added until ParseJoinPart finds no join keyword and returns null.
			while ( (part = ParseJoinPart()) != null )
			{
				mSelectStatement.From.AddJoin( part );
			}
		}

		private JoinPart ParseJoinPart()
		{
			// "left" and "right" must be followed by "join"; a bare "join" makes an inner join.
			Keyword keyword = TryKeyword( Keyword.Left, Keyword.Join, Keyword.Right );

			switch ( keyword )
			{
				case Keyword.Nak:

					return null;

				case Keyword.Left:

					ExpectedKeyword( Keyword.Join );

					return doParseJoinPart( JoinType.Left );

				case Keyword.Right:

					ExpectedKeyword( Keyword.Join );

					return doParseJoinPart( JoinType.Right );

				case Keyword.Join:

					return doParseJoinPart( JoinType.Inner );
			}
			throw new RallevexLibException( "internal error: d1b21fdf-f2f2-479e-8bc8-021b8e6cf15e" + keyword );
		}

		private JoinPart doParseJoinPart( JoinType joinType )
		{
			JoinAlias alias = ParseJoinAlias();

			ExpectedKeyword( Keyword.On );

			IExpression expr = ParseExpr();

			return new JoinPart( joinType, alias, expr );
		}

		private JoinAlias ParseJoinAlias()
		{
			// The class name is required; "as alias" after it is optional, and without it the
			// JoinAlias holds only the type.
			Type type = ResolveType( AsIdentifier( "From部分缺少Dmo类名。" ) );

			if ( !IsKeyword( Keyword.As ) )
				return new JoinAlias( type );

			string alias = AsIdentifier();

			return new JoinAlias( alias, type );
		}

		private void ParseColumns()
		{
			// Each pass reads one column with an optional alias, then ends at "from" or demands a
			// comma.
			while ( true )
			{
				//选择一个表达式。
				IExpression expr = ParseExpr();

				//可能带有as 

				string alias = null;
				if ( IsKeyword( Keyword.As ) )
					alias = AsStringExpr();

				mSelectStatement.Columns.Add( new ColumnGenerator( expr, alias ) );

				if ( IsKeyword( Keyword.From ) )
					break;

				ExpectedSymbol( Symbol.Comma );
			}

			if ( mSelectStatement.Columns.Count == 0 )
			{
				throw new DqlSyntaxException( "Select部分至少需要一个以上的列", Tokens.Current.Location );
			}
		}

		private string AsStringExpr()
		{
			// The position is taken before parsing, so the error points at the start of the alias.
			Location pos = Tokens.Current.Location;

			try
			{
				// Both casts must succeed: the alias must parse to a ValueRef holding a string,
				// otherwise the InvalidCastException becomes a syntax error.
				ValueRef expr = (ValueRef)ParseExpr();
				return (string)expr.Value;
			}
			catch ( InvalidCastException )
			{
				throw new DqlSyntaxException( "期望字符串表达式。", pos );
			}
		}

		private static Type ResolveType( string typeName )
		{
			// A type that cannot be resolved throws from the factory, so GetOrAdd stores nothing
			// and the next lookup tries again.
			return mTypeCache.GetOrAdd( typeName, doResolveType );
		}

		private static Type doResolveType( string typeName )
		{
			foreach ( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				// The name is qualified with each loaded assembly's name in turn, and the first
				// assembly that yields a type wins.
				Type type = Type.GetType( typeName + "," + assembly.GetName() );

				if ( type != null )
					return type;
			}
			throw new RallevexLibException( "[Dql] 无法找到类型'" + typeName + "'" );
		}
	}
}
