using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Expression parser core, with the precedence algorithm of the Dql parser: operators are read
    /// left to right, and an operator that binds tighter than the node built so far takes over that
    /// node's Right child (BinExprBase.Priority: a smaller number binds tighter; equal priorities
    /// group to the left). The rewrite goes down the right side of the tree as far as the nodes
    /// bind more loosely. Operands are values, names, calls, groups and the unary - and not;
    /// subclasses add operands (ParseSubExpr) and postfix forms such as [i] and .name (doParse),
    /// which apply to the operand just read.
    /// </summary>
    internal abstract class ExprParserBase
    {
        /// <summary>
        /// Symbols that close or separate what holds an expression; Parse stops before them.
        /// </summary>
        private static readonly Symbol[] sEndSymbols =
        {
            Symbol.Assign, Symbol.Comma, Symbol.Colon, Symbol.ParenClose, Symbol.BracketClose, Symbol.CurlyClose
        };

        protected readonly ListBuffer<Token> mList;
        private readonly GlobalVarTracker mGlobalVarTracker;

        protected ExprParserBase(ListBuffer<Token> list, GlobalVarTracker globalVarTracker)
        {
            mList = list;
            mGlobalVarTracker = globalVarTracker;
        }

        /// <summary>
        /// Parses up to the end of the line or an end symbol, which is not consumed.
        /// </summary>
        public virtual IExpression Parse()
        {
            return doParse(sEndSymbols);
        }

        private delegate IExpression CreateBinExprFunc(IExpression left, IExpression right);

        protected IExpression doParse(params Symbol[] endSymbols)
        {
            IExpression cur = ParseOperand();
            while (!mList.EOF)
            {
                var token = mList.Current as SymbolToken;
                if (token != null && ScriptUtil.Contains(endSymbols, token.Value))
                {
                    break;
                }

                CreateBinExprFunc func;
                int priority;
                if (token == null || !TryGetOperator(token.Value, out func, out priority))
                {
                    throw new SyntaxException(ErrorCode.ParseError, "语法错误。", mList.Current.Location);
                }
                mList.Inc();
                cur = ParseBinExpr(cur, func, priority);
            }
            return cur;
        }

        private static bool TryGetOperator(Symbol symbol, out CreateBinExprFunc func, out int priority)
        {
            switch (symbol)
            {
                case Symbol.Mul:
                    func = Expr.Mul;
                    priority = Expr.PRIORTY_HIGH;
                    return true;
                case Symbol.Div:
                    func = Expr.Div;
                    priority = Expr.PRIORTY_HIGH;
                    return true;
                case Symbol.Plus:
                    func = Expr.Plus;
                    priority = Expr.PRIORTY_NORMAL;
                    return true;
                case Symbol.Sub:
                    func = Expr.Sub;
                    priority = Expr.PRIORTY_NORMAL;
                    return true;
                case Symbol.Equal:
                    func = Expr.Equal;
                    break;
                case Symbol.InEqual:
                    func = Expr.InEqual;
                    break;
                case Symbol.GreaterThan:
                    func = Expr.GreaterThan;
                    break;
                case Symbol.GreaterOrEqual:
                    func = Expr.GreaterOrEqual;
                    break;
                case Symbol.LessThan:
                    func = Expr.LessThan;
                    break;
                case Symbol.LessOrEqual:
                    func = Expr.LessOrEqual;
                    break;
                case Symbol.And:
                    func = Expr.And;
                    priority = Expr.PRIORTY_AND;
                    return true;
                case Symbol.Or:
                    func = Expr.Or;
                    priority = Expr.PRIORTY_OR;
                    return true;
                default:
                    func = null;
                    priority = Expr.PRIORTY_INVALID;
                    return false;
            }
            priority = Expr.PRIORTY_LOW;
            return true;
        }

        private IExpression ParseBinExpr(IExpression cur, CreateBinExprFunc func, int priority)
        {
            IExpression right = ParseOperand();

            BinExprBase parent = null;
            var node = cur as BinExprBase;
            while (node != null && node.Priority > priority)
            {
                parent = node;
                node = node.Right as BinExprBase;
            }

            if (parent == null)
            {
                return func(cur, right);
            }
            parent.Right = func(parent.Right, right);
            return cur;
        }

        private IExpression ParseOperand()
        {
            IExpression result = ParseSubExpr();
            if (result == null)
            {
                throw new SyntaxException(ErrorCode.ParseError, "不正确的表达式。", mList.Current.Location);
            }
            while (!mList.EOF && doParse(ref result))
            {
            }
            return result;
        }

        /// <summary>
        /// Postfix forms after an operand; returns false when none follows.
        /// </summary>
        protected virtual bool doParse(ref IExpression result)
        {
            return false;
        }

        /// <summary>
        /// Returns null for a token that does not start an operand known here.
        /// </summary>
        protected virtual IExpression ParseSubExpr()
        {
            if (mList.EOF)
            {
                throw new SyntaxException(ErrorCode.ParseError, "缺少表达式。", mList.Last.Location);
            }

            Token token = mList.Current;
            switch (token.Type)
            {
                case TokenType.Value:
                    mList.Inc();
                    return Expr.ValueRef(((ValueToken)token).Value);
                case TokenType.Identifier:
                    return AsIdentifier();
                case TokenType.Symbol:
                    switch (((SymbolToken)token).Value)
                    {
                        case Symbol.ParenOpen:
                            mList.Inc();
                            IExpression group = doParse(Symbol.ParenClose);
                            ExpectedSymbol(Symbol.ParenClose);
                            return Expr.Group(group);
                        case Symbol.Sub:
                            mList.Inc();
                            return Expr.Neg(ParseOperand());
                        case Symbol.Not:
                            mList.Inc();
                            return Expr.Not(ParseOperand());
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// A name followed by '(' is a call, with optional keyword arguments "name = value";
        /// otherwise it is a variable, global if the current function declared it so.
        /// </summary>
        protected virtual IExpression AsIdentifier()
        {
            string name = ScriptUtil.AsIdentify(mList);
            if (!IsSymbol(Symbol.ParenOpen))
            {
                return Expr.VarRef(name, mGlobalVarTracker.IsGlobal(name));
            }

            IDictionary<string, IExpression> keywords = null;
            List<IExpression> parameters = ScriptUtil.ParseList(new List<IExpression>(), mList, Symbol.ParenClose,
                delegate(List<IExpression> result, ListBuffer<Token> list)
                {
                    Token next;
                    if (list.Current.Type == TokenType.Identifier && list.TryGetNext(out next)
                        && next.Type == TokenType.Symbol && ((SymbolToken)next).Value == Symbol.Assign)
                    {
                        string keyword = ScriptUtil.AsIdentify(list);
                        list.Inc();
                        if (keywords == null)
                        {
                            keywords = new Dictionary<string, IExpression>();
                        }
                        keywords[keyword] = doParse(Symbol.Comma, Symbol.ParenClose);
                    }
                    else
                    {
                        result.Add(doParse(Symbol.Comma, Symbol.ParenClose));
                    }
                });

            if (keywords == null)
            {
                return Expr.FunctionCall(name, parameters.ToArray());
            }
            return Expr.FunctionCall(name, parameters.ToArray(), keywords);
        }

        /// <summary>
        /// Consumes the symbol only on a match.
        /// </summary>
        protected bool IsSymbol(Symbol symbol)
        {
            return ScriptUtil.IsSymbol(mList, symbol);
        }

        protected void ExpectedSymbol(Symbol symbol)
        {
            ScriptUtil.AsSymbol(mList, symbol);
        }
    }
}
