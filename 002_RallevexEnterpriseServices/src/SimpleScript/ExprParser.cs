/*
 * Extends the base expression parser with postfix indexing and member access, list and dictionary
 * literals, Nil, and object construction for names that the ParserTypeSystem resolves to a script
 * type. Tokens come from the shared ListBuffer, and the literal parsers advance past their opening
 * symbol with Inc before reading the contents. When a bare variable name resolves to a type, a
 * following dot reaches that type's class methods and properties. Otherwise member access applies
 * to the computed value, and a method gets the receiver as its first argument.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.SimpleScript.Expressions;
using Rallevex.EnterpriseServices.SimpleScript.Statements;

namespace Rallevex.EnterpriseServices.SimpleScript
{
	internal sealed class ExprParser : ExprParserBase
	{
        /// <summary>
        /// Decides whether an identifier names a script type, which turns a call into construction
        /// and a dotted access into a class member access.
        /// </summary>
        private readonly ParserTypeSystem mTypeSystem;
        
        public ExprParser(ListBuffer<Token> list, ParserTypeSystem ts, GlobalVarTracker globalVarTracker)
            : base(list, globalVarTracker)
        {
            mTypeSystem = ts;
        }
		
		protected override bool doParse(ref IExpression result)
		{
            // Handles a[i]: the index is parsed up to the closing bracket, which must then follow.
            if (IsSymbol(Symbol.BracketOpen))
            {
                if (mList.EOF)
                {
                    throw new SyntaxException(ErrorCode.ParseError, "缺少下标。", mList.Last.Location);
                }
                var b = doParse(Symbol.BracketClose);
                ExpectedSymbol(Symbol.BracketClose);
                    
                // A looser binary result must not be indexed as a whole. For a + b[0], b is
                // replaced by b[0] inside the PlusExpr, whose priority 2 exceeds PRIORTY_HIGHEST.
                // A parenthesised (a + b) is a GroupExpr, not a BinExprBase, so it is indexed
                // whole.
                var be = result as BinExprBase;
                if (be != null && be.Priority > Expr.PRIORTY_HIGHEST)
                {
                    be.Right = Expr.IndexPropertyRead(be.Right, b);
                    result = be;
                }
                else
                {
                    result = Expr.IndexPropertyRead(result, b);
                }
            }
            else if (IsSymbol(Symbol.Dot))
            {
                result = AsMethodCall(result);
            }
            else
            {
				return false;
			}
			
			return true;
		}
		
        protected override IExpression ParseSubExpr()
        {
            // The base parser gets the first chance, and the literals here are tried only when it
            // returns null.
            IExpression result = base.ParseSubExpr();
            if (result != null)
            {
                return result;
            }
        
            if (mList.Current.Type == TokenType.Symbol)
            {
                var t = (SymbolToken)mList.Current;
                if(t.Value == Symbol.BracketOpen)
                {
                    return AsList();
                }
                else if(t.Value == Symbol.CurlyOpen)
                {
                    return AsDictionary();
                }
                //
                //  Process 'Nil'
                //
                else if (t.Value == Symbol.Nil)
                {
                    // Nil consumes its token and yields a constant null value.
                    mList.Inc();
                    return Expr.ValueRef(null);
                }
            }
            return null;
        }

        private MethodDef ResolveConstructor(TypeDef t, int argCounts)
        {
            try
            {
                // Constructors are chosen by argument count alone, so a missing count surfaces as
                // KeyNotFoundException and becomes a parse error that names the type and the
                // count.
                return t.GetConstructor(argCounts);
            }
            catch (KeyNotFoundException)
            {
                throw new SyntaxException(ErrorCode.ParseError, "'" + t.Name + "'没有定义有" + argCounts
                    + "个参数的构造函数。"
                    , mList.CurrentOrLast.Location);
            }
        }

        protected override IExpression AsIdentifier()
        {
            IExpression baseRet = base.AsIdentifier();

            var fce = baseRet as FunctionCallExpr;
            TypeDef t;
            // Only a plain function call whose name resolves to a type is rewritten, and any other
            // result passes through unchanged. For example, Point(1, 2), where Point is a script
            // type, becomes CreateObject with its two-argument constructor.
            if (fce == null
                || !mTypeSystem.Resolve(fce.Name, out t))
            {
                return baseRet;
            }
            else
            {
                //
                //  Check
                //
                if (fce.KeywordParameters.Count > 0)
                {
                    // Keyword arguments are rejected because constructors are matched only by
                    // positional count.
                    throw new SyntaxException(ErrorCode.ParseError, "构造函数不支持Keyword参数。"
                        , mList.CurrentOrLast.Location);
                }

                return Expr.CreateObject(ResolveConstructor(t, fce.Parameters.Length)
                    , fce.Parameters);
            }
        }

        private IExpression AsMethodCall(IExpression expr)
        {
            string name = ScriptUtil.AsIdentify(mList);

            //
            //  Check for class's member
            //
            var xinferType = ResolveType(expr);
            // A non-null xinferType means expr was a bare variable name that is also a type name,
            // so the member belongs to the type and not to a value.
            if (IsSymbol(Symbol.ParenOpen))
            {
                //
                //  Class Method
                //
                List<IExpression> args = ParseParenList();
                if (xinferType != null)
                {
                    return Expr.ClassMethodCall(ResolveClassMethod(xinferType, name), args.ToArray());
                }
                //
                //  Normal Method
                //
                else
                {
                    // For an ordinary method the receiver becomes argument zero, so x.foo(1)
                    // becomes MethodCall("foo", [x, 1]).
                    args.Insert(0, expr);
                    return Expr.MethodCall(name, args.ToArray());
                }
            }
            else
            {
                //
                //  Class Property
                //
                if (xinferType != null)
                {
                    // Without parentheses the name is read as a property: here from the resolved
                    // type, and in the else branch from the computed value.
                    return Expr.ClassPropertyRead(ResolveClassProperty(xinferType, name));
                }
                //
                //  Normal Property
                //
                else
                {
                    return Expr.PropertyRead(expr, name);
                }
            }
        }

        private MethodDef ResolveClassMethod(TypeDef type, string name)
        {
            MethodDef m;
            // A failed lookup becomes a parse error that carries the type name, the member name
            // and the location of the current or last token.
            if (type.TryGetClassMethod(name, out m))
            {
                return m;
            }
            else
            {
                throw new SyntaxException(ErrorCode.ParseError, "类'" + type.Name + "'上没有定义类方法：" + name + "。"
                    , mList.CurrentOrLast.Location);
            }
        }

        private PropertyDef ResolveClassProperty(TypeDef type, string name)
        {
            PropertyDef m;
            if (type.TryGetClassProperty(name, out m))
            {
                return m;
            }
            else
            {
                throw new SyntaxException(ErrorCode.ParseError, "'" + type.Name + "'上没有定义类属性：" + name + "。"
                    , mList.CurrentOrLast.Location);
            }
        }
        
        private TypeDef ResolveType(IExpression expr)
        {
            // Only a bare variable reference can name a type, so any other receiver, such as a
            // call result, is treated as a value.
            var v = expr as VarRef;
            if (v == null)
                return null;
        
            TypeDef t;
            if (mTypeSystem.Resolve(v.VarName, out t))
                return t;
            else
                return null;
        }
		
        private IExpression AsDictionary()
        {
            // Skips the opening curly brace. Each entry is parsed as key, colon, value and
            // appended flat, so the result alternates keys and values.
            mList.Inc();

            return Expr.DictionaryCreate(ScriptUtil.ParseList(
                new List<IExpression>()
                , mList
                , Symbol.CurlyClose
                , delegate(List<IExpression> result, ListBuffer<Token> list)
                {
                    result.Add(Parse());
                    ScriptUtil.AsSymbol(list, Symbol.Colon);
                    result.Add(Parse());
                })
                .ToArray());
        }
        
        private IExpression AsList()
        {
            mList.Inc();
            return Expr.ListCreate(ParseBracketList().ToArray());
        }
        
        private List<IExpression> ParseList(Symbol end)
        {
            return ScriptUtil.ParseList(
                    new List<IExpression>()
                    , mList
                    , end
                    , delegate(List<IExpression> result, ListBuffer<Token> list)
                    {
                        // Each element stops at a comma or at the list's closing symbol.
                        result.Add(doParse(Symbol.Comma, end));
                    });
        }

        private List<IExpression> ParseParenList()
        {
            return ParseList(Symbol.ParenClose);
        }
        
        private List<IExpression> ParseBracketList()
        {
            return ParseList(Symbol.BracketClose);
        }
    }
}
