/*
 * Raises a script error: computes the message expression, converts it with TypeMarshal.AsString
 * and throws ErrorStatementException with that text.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    internal sealed class ErrorStat : IStatement
    {
        private readonly IExpression mMessage;

        public ErrorStat(IExpression msg)
        {
            mMessage = msg;
        }

        public IExpression Message
        {
            get { return mMessage; }
        }

        public void Execute(Runner runner)
        {
            throw new ErrorStatementException(TypeMarshal.AsString(Message.Compute(runner)));
        }
    }
}
