namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    /// <summary>
    /// Ends the current function with a value computed at run time.
    /// </summary>
    internal sealed class ReturnStat : IStatement
    {
        private readonly IExpression mResult;

        public ReturnStat(IExpression result)
        {
            mResult = result;
        }

        public IExpression Result
        {
            get { return mResult; }
        }

        public void Execute(Runner runner)
        {
            throw new ReturnException(Result.Compute(runner));
        }

        public override string ToString()
        {
            return "return " + Result;
        }
    }
}
