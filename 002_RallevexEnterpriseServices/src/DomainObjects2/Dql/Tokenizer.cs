using System;
using System.Collections.Generic;
using System.Globalization;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 语法分析器。
	/// </summary>
	internal sealed class Tokenizer
	{
		/* .Const */

		private static readonly string[] KEYWORDS = { "1nak",
														"select",
														"from",
														"where",
														"order",
														"by",
														"union",
														"as",
														"asc",
														"desc",
														"having",
														"left",
														"right",
														"outer",
														"join",
														"on",
														"group",
														"when",
														"then",
														"else",
														"end",
														"distinct",
														"limit",
														"offset"
													 };

		/* .Fields */

		private readonly CharBuffer mBuffer;

		/// <summary>
		/// 当前行。
		/// </summary>
		private int mCurrentLine;

		/// <summary>
		/// 当前行的首字母位置。
		/// </summary>
		private int mCurrentLineOffset;

		/* .Ctors */

		public Tokenizer( string dql )
		{
			// The tokenizer reads the text once, from start to end.
			this.mBuffer = new CharBuffer( dql );
		}

		/* .Properties */

		/* .Methods */

		/// <summary>
		/// 进行分析。
		/// </summary>
		public ListBuffer<Token> Parse()
		{
			List<Token> tokens = new List<Token>();

			while ( !mBuffer.EOF )
			{
				if ( mBuffer.Current == '\n' )
				{
					// The line counter is zero-based, and columns are measured from the character
					// after the newline.
					mCurrentLine++;
					mBuffer.Inc();
					mCurrentLineOffset = mBuffer.Pos;
					continue;
				}

				if ( Char.IsWhiteSpace( mBuffer.Current ) )
				{
					mBuffer.Inc();
					continue;
				}

				tokens.Add( NextToken() );
			}
			//最后加上语句结束。
			tokens.Add( Token.Eol( CurrentLocation ) );
			// Eol then Eof always close the list, so the parser can check for the end of the
			// statement without running off the array.
			tokens.Add( Token.Eof( CurrentLocation ) );

			return new ListBuffer<Token>( tokens.ToArray() );
		}

		private Token NextToken()
		{
			char ch = mBuffer.Current;

			switch ( ch )
			{
				case ',':

					return AsSymbol( Symbol.Comma );

				case '.':

					return AsSymbol( Symbol.Dot );

				case '_':

					return AsIdentifier();

				case '[':

					return AsDBObject();

				case '\'':

					return AsString();

				case '=':

					return AsOperator( Operator.Equal );

				case '+':

					return AsOperator( Operator.Plus );

				case '-':

					return AsOperator( Operator.Sub );

				case '*':

					return AsOperator( Operator.Mul );

				case '/':

					return AsOperator( Operator.Div );

				case '>':

					// Peeks at the next character for two-character operators; AsOperator then
					// skips both characters.
					if ( mBuffer.TryGetNext( out ch ) && ch == '=' )
						return AsOperator( Operator.GreaterOrEqual );

					return AsOperator( Operator.Greater );

				case '<':

					if ( mBuffer.TryGetNext( out ch ) )
					{
						if ( ch == '>' )
							return AsOperator( Operator.InEqual );

						if ( ch == '=' )
							return AsOperator( Operator.LessOrEqual );
					}

					return AsOperator( Operator.Less );

				case '!':

					if ( mBuffer.TryGetNext( out ch ) && ch == '=' )
						return AsOperator( Operator.InEqual );

					// A bare "!" falls through to the syntax error below.
					break;

				case '(':

					return AsOperator( Operator.ParenLeft );

				case ')':

					return AsOperator( Operator.ParenRight );

				case '@':

					return AsParam();

				case ';':

					// A semicolon becomes an end-of-statement token, so text after it is still
					// split into tokens.
					return SemiColonAsEol();
			}

			if ( Char.IsDigit( ch ) )
				return AsNumber();

			if ( Char.IsLetter( ch ) )
				return AsIdentifier();

			throw new DqlSyntaxException( "语法错误。", CurrentLocation );
		}

		private Token SemiColonAsEol()
		{
			Location pos = CurrentLocation;

			this.mBuffer.Inc();

			return Token.Eol( pos );
		}

		private Location CurrentLocation
		{
			get { return new Location( this.mCurrentLine, this.mBuffer.Pos - this.mCurrentLineOffset ); }
		}

		private OperatorToken AsOperator( Operator @operator )
		{
			// The location is captured before advancing, so it points at the operator's first
			// character.
			OperatorToken ret = Token.Operator( @operator, CurrentLocation ); ;

			if ( @operator == Operator.InEqual || @operator == Operator.GreaterOrEqual ||
					 @operator == Operator.LessOrEqual )
			{
				// The two-character operators consume their second character here; "!=" and "<>"
				// both map to InEqual.
				mBuffer.Inc();
			}

			mBuffer.Inc();

			return ret;
		}

		private ParamToken AsParam()
		{
			int start = this.mBuffer.Pos;

			// The parameter name keeps its leading "@".
			while ( this.mBuffer.Inc() && (Char.IsLetterOrDigit( this.mBuffer.Current ) || this.mBuffer.Current == '_') )
			{
			}

			string paramName = mBuffer.GetString( start );

			return Token.Param( paramName, new Location( mCurrentLine, start - mCurrentLineOffset ) );
		}

		private InstanceValueToken AsString()
		{
			int start = this.mBuffer.Pos;

			while ( true )
			{
				if ( !this.mBuffer.Inc() )
					throw new DqlSyntaxException( "字符串格式错误，未结束的字符串。", CurrentLocation );

				if ( this.mBuffer.Current == '\'' )
				{
					// The text between the quotes; there is no escape, so a string cannot contain
					// a quote.
					string val = mBuffer.GetString( start + 1 );
					mBuffer.Inc();

					return Token.InstanceValue( val, new Location( mCurrentLine, start - mCurrentLineOffset ) );
				}
			}
		}

		private InstanceValueToken AsNumber()
		{
			Location currentLoc = CurrentLocation;
			
			int start = this.mBuffer.Pos;

			// Dots are accepted anywhere, so a number such as "1.2.3" fails when it is parsed.
			while ( this.mBuffer.Inc() && (Char.IsDigit( this.mBuffer.Current ) || mBuffer.Current == '.') )
			{
			}

			string num = mBuffer.GetString( start );

			// '$' only stands for "no suffix" at the end of the input; it matches no case.
			char surfix = '$';
			if ( !mBuffer.EOF )
				surfix = mBuffer.Current;

			return Token.InstanceValue( ParseValue( num, surfix ), currentLoc );
		}

		private object ParseValue( string s, char surfix )
		{
			switch ( surfix )
			{
				case 'L':
				case 'l':

					// The suffix letter is consumed only when it is recognized. Float takes only a
					// lowercase 'f'.
					mBuffer.Inc();
					return Int64.Parse( s, CultureInfo.InvariantCulture );

				case 'D':
				case 'd':

					mBuffer.Inc();
					return Double.Parse( s, CultureInfo.InvariantCulture );

				case 'M':
				case 'm':

					mBuffer.Inc();
					return Decimal.Parse( s, CultureInfo.InvariantCulture );

				case 'f':

					mBuffer.Inc();
					return Single.Parse( s, CultureInfo.InvariantCulture );
			}

			// With no suffix, "12" becomes an Int32 and "1.5" becomes a Decimal, never a Double.
			if ( s.IndexOf( '.' ) == -1 )
				return Int32.Parse( s, CultureInfo.InvariantCulture );

			return Decimal.Parse( s, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// 分析标识符和关键词。
		/// </summary>
		private Token AsIdentifier()
		{
			Location currentLoc = CurrentLocation;

			int start = this.mBuffer.Pos;

			while ( this.mBuffer.Inc() && (Char.IsLetterOrDigit( this.mBuffer.Current ) || this.mBuffer.Current == '_') )
			{
			}

			// The text also includes a leading underscore when the identifier started with one.
			string txt = mBuffer.GetString( start );

			//检查是否关键词。
			for ( int i = 0; i < KEYWORDS.Length; i++ )
				if ( ParserBase.NameEquals( txt, KEYWORDS[ i ] ) )
					return Token.Keyword( (Keyword)i, currentLoc );

			//检查常量值。

			if ( ParserBase.NameEquals( txt, "true" ) )
				return Token.InstanceValue( true, currentLoc );

			if ( ParserBase.NameEquals( txt, "false" ) )
				return Token.InstanceValue( false, currentLoc );

			// The null literal becomes DBNull.Value.
			if ( ParserBase.NameEquals( txt, "null" ) )
				return Token.InstanceValue( DBNull.Value, currentLoc );

			//运算符。

			if ( ParserBase.NameEquals( txt, "and" ) )
				return Token.Operator( Operator.And, currentLoc );

			if ( ParserBase.NameEquals( txt, "or" ) )
				return Token.Operator( Operator.Or, currentLoc );

			if ( ParserBase.NameEquals( txt, "not" ) )
				return Token.Operator( Operator.Not, currentLoc );

			if ( ParserBase.NameEquals( txt, "is" ) )
				return Token.Operator( Operator.Is, currentLoc );

			if ( ParserBase.NameEquals( txt, "like" ) )
				return Token.Operator( Operator.Like, currentLoc );

			if ( ParserBase.NameEquals( txt, "in" ) )
				return Token.Operator( Operator.In, currentLoc );

			if ( ParserBase.NameEquals( txt, "case" ) )
				return Token.Operator( Operator.Case, currentLoc );

			if ( ParserBase.NameEquals( txt, "contains" ) )
				return Token.Operator( Operator.Contains, currentLoc );
				
			// Any word that is not a keyword, literal or operator-word becomes a plain identifier.
			return Token.Identifier( txt, currentLoc );
		}

		private SymbolToken AsSymbol( Symbol val )
		{
			Location currentLoc = CurrentLocation;
			mBuffer.Inc();
			return Token.Symbol( val, currentLoc );
		}

		private IdentifierToken AsDBObject()
		{
			Location currentLoc = CurrentLocation;

			int start = mBuffer.Pos;
			// A missing closing bracket simply reads to the end of the input.
			while ( mBuffer.Inc() )
			{
				if ( mBuffer.Current == ']' )
				{
					mBuffer.Inc();
					break;
				}
			}

			string val = mBuffer.GetString( start );

			//去掉前后的[]符号。
			val = val.Trim( '[', ']' );

			return Token.Identifier( val, currentLoc );
		}
	}

#if false // second copies of TokenType.cs and Operator.cs, which are the ones built
	/* ..Enums */

	internal enum TokenType
	{
		/// <summary>
		/// 标识符。
		/// </summary>
		Identifier,
		/// <summary>
		/// 关键词。
		/// </summary>
		Keyword,
		/// <summary>
		/// 符号。
		/// </summary>
		Symbol,
		/// <summary>
		/// 运算符。
		/// </summary>
		Operator,
		/// <summary>
		/// 实例本身的值。
		/// </summary>
		InstanceValue,
		/// <summary>
		/// 参数。
		/// </summary>
		Param,
		/// <summary>
		/// 表达式语句结束。
		/// </summary>
		Eol,
		/// <summary>
		/// 文件结束。
		/// </summary>
		Eof
	}

	/// <summary>
	/// InEqual covers both "!=" and "&lt;&gt;".
	/// </summary>
	internal enum Operator
	{
		/// <summary>
		/// 加号。
		/// </summary>
		Plus,
		/// <summary>
		/// 减号。
		/// </summary>
		Sub,
		/// <summary>
		/// 乘。
		/// </summary>
		Mul,
		/// <summary>
		/// 除。
		/// </summary>
		Div,
		/// <summary>
		/// 等号。
		/// </summary>
		Equal,
		/// <summary>
		/// 绝对不等号。
		/// </summary>
		InEqual,
		/// <summary>
		/// 大于。
		/// </summary>
		Greater,
		/// <summary>
		/// 大于或等于。
		/// </summary>
		GreaterOrEqual,
		/// <summary>
		/// 小于。
		/// </summary>
		Less,
		/// <summary>
		/// 小于或等于。
		/// </summary>
		LessOrEqual,
		/// <summary>
		/// 并且。
		/// </summary>
		And,
		/// <summary>
		/// 或者。
		/// </summary>
		Or,
		/// <summary>
		/// 非。
		/// </summary>
		Not,
		/// <summary>
		/// 是。
		/// </summary>
		Is,
		/// <summary>
		/// 相似。
		/// </summary>
		Like,
		/// <summary>
		/// 在某个集合范围内。
		/// </summary>
		In,
		/// <summary>
		/// 当...条件满足。
		/// </summary>
		Case,
		/// <summary>
		/// 包含某个值。
		/// </summary>
		Contains,
		/// <summary>
		/// 左括号。
		/// </summary>
		ParenLeft,
		/// <summary>
		/// 右括号。
		/// </summary>
		ParenRight
	}
#endif
}
