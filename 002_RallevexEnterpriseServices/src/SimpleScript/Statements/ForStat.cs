/*
 * for-in loop: binds each element of the list to the loop variable in the runner's VarStore and
 * runs the body. ContinueException ends only the current pass and BreakException ends the loop.
 * The loop variable is removed from VarStore after either a normal or a broken finish.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    internal sealed class ForStat : IStatement
    {
        private readonly string mLoopVar;
        private readonly IExpression mListExpr;
        private readonly IStatement mLoopBody;

        public ForStat(string loopVar, IExpression listExpr, IStatement body)
        {
            mLoopVar = loopVar;
            mListExpr = listExpr;
            mLoopBody = body;
        }

        public string LoopVar
        {
            get { return mLoopVar; }
        }

        public IExpression ListExpr
        {
            get { return mListExpr; }
        }

        public IStatement LoopBody
        {
            get { return mLoopBody; }
        }

        public void Execute(Runner runner)
        {
            try
            {
                // The list expression is computed and converted with TypeMarshal.AsList once,
                // before iteration, not on every pass.
                foreach (object x in TypeMarshal.AsList(ListExpr.Compute(runner)))
                {
                    runner.VarStore[LoopVar] = x;
                    try
                    {
                        LoopBody.Execute(runner);
                    }
                    catch (ContinueException)
                    {
                    }
                }
            }
            catch (BreakException)
            {

            }
            runner.VarStore.Remove(LoopVar);
        }
    }
}
