namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    /// <summary>
    /// A variable as assignment target: in the current scope, or in Global when the function
    /// declared it global.
    /// </summary>
    internal sealed class VarLeftValue : ILeftValue
    {
        private readonly string mName;
        private readonly bool mGlobal;

        public VarLeftValue(string name, bool global)
        {
            mName = name;
            mGlobal = global;
        }

        public void Assign(Runner runner, IExpression value)
        {
            object val = value.Compute(runner);
            if (mGlobal)
            {
                runner.Global[mName] = val;
            }
            else
            {
                runner.VarStore[mName] = val;
            }
        }

        public override string ToString()
        {
            return mName;
        }
    }
}
