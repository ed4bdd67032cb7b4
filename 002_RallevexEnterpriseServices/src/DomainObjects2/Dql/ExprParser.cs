/*
 * Recursive-descent parser that turns a token list into a DQL expression tree. ParserBase wraps
 * the shared ListBuffer cursor: the Is and Try helpers consume a token only when it matches and
 * report whether it did, while the Expected helpers consume it or throw DqlSyntaxException at its
 * location. ExprParser reads one operand at a time with ParseSubExpr and joins operands left to
 * right through ParseBinExpr, which reorders the tree by operator priority. List items are read by
 * fresh ExprParser instances and subqueries by StatParser, all on the same token buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal abstract class ParserBase
	{
		/// <summary>
		/// Case-insensitive ordinal comparison, so NameEquals("DateTime", "datetime") is true.
		/// </summary>
		public static StringComparer Comparor = StringComparer.OrdinalIgnoreCase;

		protected ParserBase(ListBuffer<Token> tokens)
		{
			this.mTokens = tokens;
		}

		private readonly ListBuffer<Token> mTokens;

		protected ListBuffer<Token> Tokens
		{
			get
			{
				return mTokens;
			}
		}

		protected Boolean IsKeyword(Keyword keyword)
		{
			return TryKeyword(keyword) != Keyword.Nak;
		}

		/// <summary>
		/// Consumes the current token only when it is a keyword in the given set, and returns that
		/// keyword; otherwise returns Keyword.Nak and leaves the cursor where it was.
		/// </summary>
		protected Keyword TryKeyword(params Keyword[] keywords)
		{
			KeywordToken tok = Tokens.Current as KeywordToken;
			if (tok == null)
			{
				return Keyword.Nak;
			}

			Keyword keyword = tok.Value;
			if (keywords.Contains(keyword))
			{
				Tokens.Inc();
				return keyword;
			}
			else
				return Keyword.Nak;
		}

		protected Boolean IsOperator(Operator op)
		{
			Token tok = mTokens.Current;
			if (tok.Type == TokenType.Operator && ((OperatorToken)tok).Value == op)
			{
				mTokens.Inc();
				return true;
			}
			return false;
		}

		/// <summary>
		/// A NULL literal reaches the parser as an InstanceValueToken holding DBNull.Value; the
		/// test matches by reference against that single instance.
		/// </summary>
		protected Boolean IsNull()
		{
			Token tok = mTokens.Current;
			if (tok.Type == TokenType.InstanceValue && ((InstanceValueToken)tok).Value == DBNull.Value)
			{
				mTokens.Inc();
				return true;
			}
			return false;
		}

		protected void ExpectedOperator(Operator op)
		{
			Token tok = mTokens.Current;
			if (tok.Type != TokenType.Operator || ((OperatorToken)tok).Value != op)
			{
				throw new DqlSyntaxException("缺少" + op + "。", tok.Location);
			}
			mTokens.Inc();
		}

		protected void ExpectedEol()
		{
			Token tok = Tokens.Current;
			if (tok.Type != TokenType.Eol)
			{
				throw new DqlSyntaxException("期望EOL。", mTokens.Current.Location);
			}
			Tokens.Inc();
		}

		protected Boolean IsSymbol(Symbol symbol)
		{
			Token tok = mTokens.Current;
			if (tok.Type == TokenType.Symbol && ((SymbolToken)tok).Value == symbol)
			{
				mTokens.Inc();
				return true;
			}
			return false;
		}

		protected void ExpectedSymbol(Symbol symbol)
		{
			Token tok = mTokens.Current;
			if (tok.Type != TokenType.Symbol || ((SymbolToken)tok).Value != symbol)
			{
				throw new DqlSyntaxException("缺少" + symbol + "。", tok.Location);
			}
			mTokens.Inc();
		}

		protected void ExpectedKeyword(Keyword keyword)
		{
			Token tok = mTokens.Current;
			if (tok.Type != TokenType.Keyword || ((KeywordToken)tok).Value != keyword)
			{
				throw new DqlSyntaxException("缺少" + keyword + "。", tok.Location);
			}
			mTokens.Inc();
		}

		protected String AsIdentifier()
		{
			return AsIdentifier("缺少标识符");
		}

		/// <summary>
		/// Returns the identifier text and moves past it; any other token raises errMsg at that
		/// token.
		/// </summary>
		protected String AsIdentifier(String errMsg)
		{
			IdentifierToken tok = Tokens.Current as IdentifierToken;
			if (tok == null)
			{
				throw new DqlSyntaxException(errMsg, Tokens.Current.Location);
			}
			Tokens.Inc();
			return tok.Value;
		}

		public static bool NameEquals(String x, String y)
		{
			return Comparor.Equals(x, y);
		}
	}

	internal sealed class ExprParser : ParserBase
	{
		public ExprParser(ListBuffer<Token> tokens)
			: base(tokens)
		{ }

		/// <summary>
		/// Count of '(' opened by this instance and not yet closed. Because it is per instance, a
		/// nested parser built for a list starts at zero and leaves the list's own ')' unconsumed.
		/// </summary>
		private Int32 parenLevel;

		/// <summary>
		/// Left-to-right loop that attaches each binary operator as it is met; precedence is
		/// handled by ParseBinExpr rewriting the tree. A ')' at depth zero ends the loop without
		/// being consumed, so the caller (a list, a function or a subquery) can consume it.
		/// </summary>
		public IExpression Parse()
		{
			Int32 startLevel = parenLevel;
			IExpression cur = ParseSubExpr();
			Boolean closed = false;
			// Any non-operator token, such as a comma, a keyword like THEN, or end of input, ends
			// the expression without being consumed.
			while (!closed && !Tokens.EOF && Tokens.Current.Type == TokenType.Operator)
			{
				Operator currentOperator = ((OperatorToken)Tokens.Current).Value;
				switch (currentOperator)
				{
					case Operator.Equal:
						cur = ParseBinExpr(cur, Expr.EQ);
						break;
					case Operator.InEqual:
						cur = ParseBinExpr(cur, Expr.InEQ);
						break;
					case Operator.Plus:
						cur = ParseBinExpr(cur, Expr.Plus);
						break;
					case Operator.Sub:
						cur = ParseBinExpr(cur, Expr.Sub);
						break;
					case Operator.Mul:
						cur = ParseBinExpr(cur, Expr.Mul);
						break;
					case Operator.Div:
						cur = ParseBinExpr(cur, Expr.Div);
						break;
					case Operator.Greater:
						cur = ParseBinExpr(cur, Expr.Greater);
						break;
					case Operator.GreaterOrEqual:
						cur = ParseBinExpr(cur, Expr.GreaterOrEqual);
						break;
					case Operator.Less:
						cur = ParseBinExpr(cur, Expr.Less);
						break;
					case Operator.LessOrEqual:
						cur = ParseBinExpr(cur, Expr.LessOrEqual);
						break;
					case Operator.And:
						cur = ParseBinExpr(cur, Expr.And);
						break;
					case Operator.Or:
						cur = ParseBinExpr(cur, Expr.Or);
						break;
					case Operator.Like:
						cur = ParseBinExpr(cur, Expr.Like);
						break;

					case Operator.Contains:
						cur = ParseBinExpr(cur, Expr.Contains);
						break;

					case Operator.In:
						// IN is followed by a parenthesized list, so the builder reads the list
						// itself, starting with its '('.
						cur = ParseBinExpr(cur, left => Expr.In(left, ParseList()));
						break;
					case Operator.Not:
						// After NOT is skipped, the next operator is left current, so ParseBinExpr
						// reads LIKE, IN or CONTAINS as the operator and uses its priority for the
						// rewrite.
						if (Tokens.Inc() && Tokens.Current.Type == TokenType.Operator)
						{
							Operator nextOperator = ((OperatorToken)Tokens.Current).Value;
							switch (nextOperator)
							{
								case Operator.Like:
									cur = ParseBinExpr(cur, Expr.NotLike);
									break;
								case Operator.In:
									cur = ParseBinExpr(cur, left => Expr.NotIn(left, ParseList()));
									break;

								case Operator.Contains:
									cur = ParseBinExpr(cur, Expr.NotContains);
									break;

								default:
									throw new DqlSyntaxException("'Not'后面缺少 like / in / contains。", Tokens.Last.Location);
							}
						}
						else
						{
							throw new DqlSyntaxException("'Not'后面缺少 like / in / contains。", Tokens.Last.Location);
						}
						break;
					case Operator.ParenRight:
						// A ')' that closes a group opened inside this parser is consumed and
						// lowers the depth; at depth zero it is left for the caller.
						if (parenLevel != 0)
						{
							parenLevel--;
							Tokens.Inc();
						}
						closed = true;
						break;

					case Operator.Is:
						// ParseIsNull serves as the builder: in place of a right operand it reads
						// NULL or NOT NULL.
						cur = ParseBinExpr(cur, ParseIsNull);
						break;
					default:
						throw new DqlSyntaxException("不应当出现的操作符：" + ((OperatorToken)Tokens.Current).Value + "。", Tokens.Current.Location);
				}
			}
			// A depth above the one on entry means a '(' opened here was never closed.
			if (parenLevel > startLevel)
			{
				throw new DqlSyntaxException("括号不匹配。", Tokens[0].Location);
			}
			return cur;
		}

		/// <summary>
		/// If the left node binds less tightly than the new operator, the new one takes over its
		/// right child. With "a + b * c", Plus priority above Mul's slot yields Plus(a, Mul(b, c));
		/// the right spine is followed down, so "a > 1 + 2 * 3" gives Greater(a, Plus(1, Mul(2, 3))).
		/// </summary>
		private IExpression ParseBinExpr(IExpression cur, CreateBinExprFunc func)
		{
			// The builder reads the right operand as a single term; longer right sides are
			// attached by later passes of the loop.
			return ParseBinExpr(cur, left => func(left, ParseSubExpr()));
		}

		/// <summary>
		/// As above, with build making the node from its left operand and reading the rest itself.
		/// </summary>
		private IExpression ParseBinExpr(IExpression cur, Func<IExpression, IExpression> build)
		{
			Operator opr = ((OperatorToken)Tokens.Current).Value;
			Tokens.Inc();

			BinExprBase curAsBinOpr = cur as BinExprBase;
			if (curAsBinOpr != null)
			{
				if (curAsBinOpr.Priority > BinExprBase.Priorties[(Int32)opr])
				{
					while (curAsBinOpr.Right is BinExprBase && ((BinExprBase)curAsBinOpr.Right).Priority > BinExprBase.Priorties[(Int32)opr])
						curAsBinOpr = (BinExprBase)curAsBinOpr.Right;
					curAsBinOpr.Right = build(curAsBinOpr.Right);
					return cur;
				}
			}

			// Otherwise the whole current tree becomes the left operand. A node that is not a
			// BinExprBase, such as GroupExpr, is never opened up, which is how parentheses
			// override priority.
			return build(cur);
		}

		/// <summary>
		/// Reads one operand: a parameter, a name, a literal, a prefix operator or a SELECT
		/// subquery; any other token is a syntax error.
		/// </summary>
		private IExpression ParseSubExpr()
		{
			switch (Tokens.Current.Type)
			{
				case TokenType.Param:
					return AsParam();
				case TokenType.Identifier:
					return OnIdentifier();
				case TokenType.InstanceValue:
					return AsInstanceValue();
				case TokenType.Operator:
					return AsOperator();
				case TokenType.Keyword:
					if (((KeywordToken)Tokens.Current).Value == Keyword.Select)
					{
						return AsSubQuery();
					}
					break;

			}
			throw new DqlSyntaxException("不正确的表达式。", Tokens.Current.Location);

		}



		private IExpression AsSubQuery()
		{
			// StatParser shares the same buffer, so when it returns the cursor is past the
			// subquery.
			SelectStatement query = new StatParser(Tokens).ParseAsSubQuery();
			return Expr.SubQuery(query);
		}

		private IExpression AsOperator()
		{
			switch (((OperatorToken)Tokens.Current).Value)
			{
				// Unary minus is folded into the literal at parse time: "-5" gives ValueRef(-5).
				// Anything that is not a literal, such as "-a" or "-(5)", fails.
				case Operator.Sub:
					Tokens.Inc();
					IExpression expr = ParseSubExpr();
					ValueRef valueRef = expr as ValueRef;
					if (valueRef == null)
					{
						throw new DqlSyntaxException("期望数值。", Tokens.Current.Location);
					}
					return Expr.ValueRef(Negative(valueRef.Value));

				case Operator.ParenLeft:
					// The depth goes up before the nested Parse call on this same instance, so
					// that call consumes the matching ')' and lowers the depth again. An unmatched
					// '(' leaves the depth raised, and the outer call throws.
					parenLevel++;
					Tokens.Inc();
					return Expr.Group(Parse());

				case Operator.Not:
					Tokens.Inc();
					// NOT takes the next term; ParseBinExpr then extends it by priority.
					return Expr.Not(ParseSubExpr());

				case Operator.Case:
					Tokens.Inc();
					return ParseCase();

				default:
					throw new DqlSyntaxException("不正确的表达式。", Tokens.Current.Location);

			}
		}

		/// <summary>
		/// A WHEN right after CASE gives the searched form with a null case expression; otherwise
		/// the leading expression is parsed first. Each Parse stops at the next keyword, since only
		/// operators continue its loop. For "CASE x WHEN 1 THEN 2 ELSE 3 END" the case expression
		/// is x and exprs is [1, 2, 3].
		/// </summary>
		private IExpression ParseCase()
		{
			IExpression caseExpr;
			if (IsKeyword(Keyword.When))
			{
				caseExpr = null;
			}
			else
			{
				caseExpr = Parse();
				ExpectedKeyword(Keyword.When);
			}

			List<IExpression> exprs = new List<IExpression>();
			do
			{
				exprs.Add(Parse());
				ExpectedKeyword(Keyword.Then);
				exprs.Add(Parse());
			} while (IsKeyword(Keyword.When));
			if (IsKeyword(Keyword.Else))
			{
				exprs.Add(Parse());
			}

			ExpectedKeyword(Keyword.End);
			return Expr.SimpleCase(caseExpr, exprs.ToArray());
		}

		private IExpression AsParam()
		{
			IExpression ret = Expr.ParamRef(((ParamToken)Tokens.Current).Value);
			Tokens.Inc();
			return ret;
		}

		/// <summary>
		/// Looks one token past the name: '(' makes it a function call, '.' makes "t.col" the field
		/// col qualified by alias t, and anything else leaves a plain field.
		/// </summary>
		private IExpression OnIdentifier()
		{
			Location pos = Tokens.Current.Location;
			String id = ((IdentifierToken)Tokens.Current).Value;

			if (Tokens.Inc())
			{
				if (IsOperator(Operator.ParenLeft))
				{
					return AsFunction(id, pos);
				}
				else if (IsSymbol(Symbol.Dot))
				{
					String alias2 = AsIdentifier();
					return new FieldRef(alias2, id);
				}
			}

			return Expr.FieldRef(id);
		}

		/// <summary>
		/// The '(' is already consumed, so argument lists are read with skipParenLeft true.
		/// datetime(...) is folded into a DateTime constant here instead of becoming a function
		/// node.
		/// </summary>
		private IExpression AsFunction(String funcName, Location startPos)
		{
			if (NameEquals(funcName, "datetime"))
			{
				return Expr.ValueRef(AsDateTime(startPos));
			}
			else if (NameEquals(funcName, "count") && IsKeyword(Keyword.Distinct))
			{
				return ParseDistinctCount();
			}
			else
			{
				IExpression[] exprs = ParseList(true);
				CheckFuncSignature(funcName, exprs.Length, startPos);
				switch (exprs.Length)
				{
					case 0:
						return Expr.ZeroArgFunc(funcName);
					case 1:
						return Expr.OneArgFunc(funcName, exprs[0]);
					case 2:
						return Expr.TwoArgFunc(funcName, exprs[0], exprs[1]);
					case 3:
						return Expr.ThreeArgFunc(funcName, exprs[0], exprs[1], exprs[2]);
					default:
						throw new DqlSyntaxException("不支持" + exprs.Length + "个参数的函数", startPos);
				}
			}
		}

		private IExpression ParseDistinctCount()
		{
			// DISTINCT was consumed by IsKeyword. A fresh parser reads the argument and stops at
			// the ')' at its depth zero, which is then required.
			IExpression arg = new ExprParser(Tokens).Parse();
			ExpectedOperator(Operator.ParenRight);
			return Expr.DistinctCount(arg);
		}

		private DateTime AsDateTime(Location pos)
		{
			// Three integers give year, month and day at midnight; five add hour and minute with
			// zero seconds; six add seconds. Values outside DateTime's ranges throw
			// ArgumentOutOfRangeException from the constructor, not a DqlSyntaxException.
			Int32[] nums = ParseList(true, ExpectedInteger);
			switch (nums.Length)
			{
				case 3:
					return new DateTime(nums[0], nums[1], nums[2]);
				case 5:
					return new DateTime(nums[0], nums[1], nums[2], nums[3], nums[4], 0);
				case 6:
					return new DateTime(nums[0], nums[1], nums[2], nums[3], nums[4], nums[5]);
				default:
					throw new DqlSyntaxException("datetime函数期望3或5或6个参数，实际" + nums.Length + "个参数。", pos);
			}
		}

		private Int32 ExpectedInteger()
		{
			InstanceValueToken val = Tokens.Current as InstanceValueToken;
			if (val == null)
			{
				throw new DqlSyntaxException("期望整数。", Tokens.Current.Location);
			}

			Int32 ret;
			try
			{
				// Unboxing needs the boxed value to be exactly Int32, so a literal held as Int64
				// or Decimal throws InvalidCastException and is reported as a syntax error.
				ret = (Int32)val.Value;
			}
			catch (InvalidCastException)
			{
				throw new DqlSyntaxException("期望整数。", Tokens.Current.Location);
			}

			Tokens.Inc();
			return ret;
		}

		/// <summary>
		/// Returns on the first allowed count that matches. No allowed counts at all means the
		/// function is unknown; otherwise the error lists every allowed count joined with "或".
		/// </summary>
		private static void CheckFuncSignature(String funcName, Int32 paramCount, Location startPos)
		{
			IList<Int32> allowedCounts = new List<Int32>();
			foreach (Int32 allowedCount in Func.GetFuncAllowedParams(funcName))
			{
				if (paramCount == allowedCount)
				{
					return;
				}
				allowedCounts.Add(allowedCount);
			}

			if (allowedCounts.Count == 0)
			{
				throw new DqlSyntaxException(String.Format("函数'{0}'不存在。", funcName), startPos);
			}
			else
			{
				String msg = String.Format("函数'{0}'期望{1}个参数，却有{2}个参数。",
							 funcName,
							 String.Join("或", allowedCounts),
							 paramCount);
				throw new DqlSyntaxException(msg, startPos);
			}
		}

		private IExpression AsInstanceValue()
		{
			Object val = ((InstanceValueToken)Tokens.Current).Value;
			Tokens.Inc();
			return val == DBNull.Value ? Expr.Null() : Expr.ValueRef(val);
		}

		/// <summary>
		/// Items are separated by commas, and after an item anything other than a comma must be
		/// ')'. "()" yields an empty array and "(1, 2)" yields two items. Reaching end of input
		/// before ')' is an error.
		/// </summary>
		private T[] ParseList<T>(Boolean skipParenLeft, Func<T> itemParser)
		{
			if (!skipParenLeft)
			{
				ExpectedOperator(Operator.ParenLeft);
			}

			IList<T> ret = new List<T>();
			while (!Tokens.EOF)
			{
				if (IsOperator(Operator.ParenRight))
				{
					return ret.ToArray();
				}

				ret.Add(itemParser());
				if (Tokens.EOF)
				{
					throw new DqlSyntaxException("缺少','或者')'", Tokens.Last.Location);
				}
				else if (!IsSymbol(Symbol.Comma))
				{
					ExpectedOperator(Operator.ParenRight);
					return ret.ToArray();
				}
			}

			throw new DqlSyntaxException("缺少')'", Tokens.Last.Location);
		}

		private IExpression[] ParseList()
		{
			return ParseList(false);
		}

		private IExpression[] ParseList(Boolean skipParenLeft)
		{
			// Each item gets a fresh parser whose depth starts at zero, so it stops at a ',' or at
			// the list's ')' without consuming it.
			return ParseList(skipParenLeft, new ExprParser(Tokens).Parse);
		}

		private IExpression ParseIsNull(IExpression cur)
		{
			// IS is already skipped; accepts NULL or NOT NULL.
			if (IsNull())
			{
				return Expr.IsNull(cur);
			}
			// Besides NULL itself, only NOT followed by NULL is accepted after IS.
			if (Tokens.Current.Type == TokenType.Operator && ((OperatorToken)Tokens.Current).Value == Operator.Not)
			{
				if (Tokens.Inc() && IsNull())
				{
					return Expr.IsNotNull(cur);
				}
			}
			throw new DqlSyntaxException("缺少Null。", Tokens.Current.Location);
		}

		/// <summary>
		/// Only Int32, Decimal, Int64, Single and Double literals can be negated; the result keeps
		/// the input's type.
		/// </summary>
		private Object Negative(Object val)
		{
			if (val is Int32)
			{
				return -(Int32)val;
			}
			else if (val is Decimal)
			{
				return -(Decimal)val;
			}
			else if (val is Int64)
			{
				return -(Int64)val;
			}
			else if (val is Single)
			{
				return -(Single)val;
			}
			else if (val is double)
			{
				return -(double)val;
			}
			else
			{
				throw new DqlSyntaxException("期望数值。", Tokens.Current.Location);
			}
		}

		/// <summary>
		/// Signature shared by the two-operand Expr factory methods, so method groups like Expr.EQ
		/// can be passed as builders.
		/// </summary>
		private delegate IExpression CreateBinExprFunc(IExpression left, IExpression y);
	}

}
