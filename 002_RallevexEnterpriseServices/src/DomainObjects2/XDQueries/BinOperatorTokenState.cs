/*
 * Turns the operator at the head of the code queue into a binary-operator token, then switches the
 * machine to the Expression state. '>' and '<' also take a following '=', '!' must have one, and
 * any other character throws with the queue position.
 */
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    sealed class BinOperatorTokenState : TokenParserState
    {
        protected override Token  doParse(TokenParserMachine machine)
        {
            SqlBinaryOperatorType op;
            char ch = machine.Code.Dequeue();
            switch (ch)
            {
            case '+':
                op = SqlBinaryOperatorType.Add;
                break;
            case '-':
                op = SqlBinaryOperatorType.Subtract;
                break;
            case '*':
                op = SqlBinaryOperatorType.Multiply;
                break;
            case '/':
                op = SqlBinaryOperatorType.Divide;
                break;
            case '=':
                op = SqlBinaryOperatorType.Equal;
                break;
            case '>':
                // ">=5" consumes the '=' and gives GreaterThanOrEqual; for ">5" the '5' is read
                // and put back, giving GreaterThan.
                op = SkipNextEqual(machine.Code)
                    ? SqlBinaryOperatorType.GreaterThanOrEqual
                    : SqlBinaryOperatorType.GreaterThan;
                break;
            case '<':
                op = SkipNextEqual(machine.Code)
                    ? SqlBinaryOperatorType.LessThanOrEqual
                    : SqlBinaryOperatorType.LessThan;
                break;
            case '!':
                if (! SkipNextEqual(machine.Code))
                    throw machine.Code.Error("运算符'!='缺少'='。");
                op = SqlBinaryOperatorType.InEqual;
                break;
            default:
                throw new RallevexLibException("表达式错误，此时应为运算符。位置："
                    + machine.Code.Index);
            }
            machine.Switch(Expression);
            return new Token(TokenType.BinOperator, op);
        }

        /// <summary>
        /// Consumes the next character only when it is '='. Reaching the end of the code throws, so
        /// a trailing '&gt;' or '&lt;' is an error, not a complete operator.
        /// </summary>
        private static bool SkipNextEqual(CodeQueue code)
        {
            char ch = code.Dequeue("不完成的操作运或不完整的表达式。");
            if (ch == '=')
                return true;
            else
            {
                code.Rollback();
                return false;
            }
        }
    }
}
