/*
 * States of the Dql expression parser. DqlParser holds a stack of these states, the token queue,
 * and an analyze stack of operands and operator tokens. Process consumes tokens and pushes
 * operands or further states. OnPopup, empty by default, is where the operator and comma states
 * combine or continue once the operand they asked for is on the analyze stack. The states are
 * shared static singletons, and the ones shown keep no fields, so all parse data lives in the
 * parser.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    abstract class DqlState
    {
        public static readonly DqlState Expression = new DqlExpressionState();
        public static readonly DqlState Const = new DqlConstState();
        public static readonly DqlState BinOp = new DqlBinOperatorState();
        public static readonly DqlState Identifier = new DqlIdentifierState();
        public static readonly DqlState Function = new DqlFunctionState();
        public static readonly DqlState Comma = new DqlCommaExpression();

        public abstract void Process( DqlParser parser );

        public virtual void OnPopup( DqlParser parser )
        { }
    }

    sealed class DqlBinOperatorState : DqlState
    {
        public override void Process( DqlParser parser )
        {
            // The operator token is pushed before its type is checked; OnPopup later pops it from
            // between the two operands.
            Token token = parser.TokenQueue.Dequeue();
            parser.AnalyzeStack.Push(token);
            if (token.Type != TokenType.BinOperator)
                throw new RallevexLibException("Dql表达式错误，缺少运算符");
            parser.PushState(Expression);
        }

        /// <summary>
        /// Expects the left operand, the operator token and the right operand on the stack, with
        /// the right on top. A null operand, such as the one pushed for a ParamNull token, makes
        /// the whole operation null; this state then pops itself.
        /// </summary>
        public override void OnPopup( DqlParser parser )
        {
            IDQExpression right = parser.AnalyzeStack.Pop<IDQExpression>();
            Token op = parser.AnalyzeStack.Pop<Token>();
            IDQExpression left = parser.AnalyzeStack.Pop<IDQExpression>();
            PCheck.Assert(op.Type == TokenType.BinOperator);
            if (left == null || right == null)
                parser.AnalyzeStack.Push(null);
            else
                parser.AnalyzeStack.Push(Combine(left, (SqlBinaryOperatorType)op.Value, right));
            parser.PopState();
        }

        /// <summary>
        /// As Dql's ExprParser.ParseBinExpr: an operator that binds more tightly than the left
        /// operation takes over its right operand, so "a+b*c" gives a+(b*c).
        /// </summary>
        private static IDQExpression Combine(IDQExpression left, SqlBinaryOperatorType op, IDQExpression right)
        {
            BinaryOperationExpression bin = left as BinaryOperationExpression;
            // The recursion follows the right operand of left, so the new operator can sink
            // several levels into a chain built earlier.
            if (bin != null && Priority(bin.Operator) > Priority(op))
                return new BinaryOperationExpression(bin.Left, bin.Operator, Combine(bin.Right, op, right));
            return new BinaryOperationExpression(left, op, right);
        }

        /// <summary>
        /// The Dql parser's priority of the operator: its SQL text read by the Dql tokenizer.
        /// </summary>
        private static int Priority(SqlBinaryOperatorType op)
        {
            Dql.OperatorToken token = (Dql.OperatorToken)new Dql.Tokenizer(DQuerySqlVisitor.BinOperatorToSql(op)).Parse()[0];
            return Dql.BinExprBase.Priorties[(int)token.Value];
        }
    }

    class DqlExpressionState : DqlState
    {
        public override void Process(DqlParser parser)
        {
            // Only peeks, because the Const and Identifier states consume the token themselves.
            Token token = parser.TokenQueue.Peek();
            switch (token.Type)
            {
            case TokenType.Const:
                parser.SwitchState(DqlState.Const);
                break;
            case TokenType.Identifier:
                parser.SwitchState(DqlState.Identifier);
                break;
            case TokenType.ParamNull:
                // ParamNull stands as a null operand; any operation that contains it becomes null
                // in DqlBinOperatorState.OnPopup.
                parser.TokenQueue.Dequeue();
                parser.AnalyzeStack.Push(null);
                AfterState(parser);
                break;
            // An empty argument list: its ')' ends the call, which an operator may follow.
            case TokenType.RightParenthesis:
                AfterState(parser);
                break;
            case TokenType.End:
                // End of the tokens ends the expression without pushing any operand.
                parser.TokenQueue.Dequeue();
                parser.PopState();
                break;
            default:
                throw new RallevexLibException("Dql表达式语法错误(" + token.Type + ")");
            }
        }

        /// <summary>
        /// After an operand, a following operator starts a binary operation; OnPopup of the
        /// operator state applies precedence.
        /// </summary>
        protected static void AfterState(DqlParser parser)
        {
            // The operand's state is popped first, and an operator then pushes BinOp in its place.
            // A comma or ')' stays in the queue for the enclosing state, such as
            // DqlCommaExpression.OnPopup.
            parser.PopState();
            switch (parser.TokenQueue.Peek().Type)
            {
            case TokenType.BinOperator:
                parser.PushState(BinOp);
                break;
            case TokenType.End:
                parser.TokenQueue.Dequeue();
                break;
            }
        }
    }

    sealed class DqlCommaExpression : DqlExpressionState
    {
        /// <summary>
        /// Reads an argument list: each argument is parsed by an Expression state, and OnPopup
        /// looks at the token after it. For "a, b)" it parses a, dequeues ',', parses b, then
        /// dequeues ')' and pops itself.
        /// </summary>
        public override void Process(DqlParser parser)
        {
            parser.PushState(Expression);
        }

        public override void OnPopup(DqlParser parser)
        {
            Token token = parser.TokenQueue.Dequeue();
            // Any other token, such as End before ')', is a syntax error.
            if (token.Type == TokenType.Comma)
                parser.PushState(Expression);
            else if (token.Type == TokenType.RightParenthesis)
                parser.PopState();
            else
                throw new RallevexLibException("Dql语法错误，此处只允许逗号或者右括号");
        }
    }

    sealed class DqlConstState : DqlExpressionState
    {
        public override void Process(DqlParser parser)
        {
            // The constant token's value becomes a value expression; AfterState then checks for an
            // operator.
            parser.AnalyzeStack.Push(DQExpression.Value(parser.TokenQueue.Dequeue().Value));
            AfterState( parser );
        }
    }
}
