/*
 * Conditional statement: computes the condition, converts it with TypeMarshal.AsBool and runs
 * exactly one of the two branches.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    internal sealed class IfStat : IStatement
    {
        private readonly IExpression mCondExpr;
        private readonly IStatement mIfBody;
        private readonly IStatement mElseBody;
        
        public IfStat(IExpression condExpr, IStatement ifBody, IStatement elseBody)
        {
            mCondExpr = condExpr;
            mIfBody = ifBody;
            mElseBody = elseBody;
        }
        
        public IExpression CondExpr
        {
            get{ return mCondExpr; }
        }
        
        public IStatement TruePart
        {
            get { return mIfBody; }
        }
        
        public IStatement FalsePart
        {
            get { return mElseBody; }
        }

        public void Execute(Runner runner)
        {
            if (TypeMarshal.AsBool(CondExpr.Compute(runner)))
            {
                TruePart.Execute(runner);
            }
            else
            {
                // FalsePart runs whenever the condition is false, so an if without an else must
                // hold a statement such as EmptyStat.Empty there, not null.
                FalsePart.Execute(runner);
            }
        }
    }
}
