namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    /// <summary>
    /// "def": defines the function on the runner when the statement runs.
    /// </summary>
    internal sealed class FunctionDefStat : IStatement
    {
        private readonly CustomFunction mFunction;

        public FunctionDefStat(CustomFunction function)
        {
            mFunction = function;
        }

        public void Execute(Runner runner)
        {
            runner.DefFunction(mFunction);
        }
    }
}
