using System;

namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    /// <summary>
    /// A member or index as assignment target: the assignment runs the matching write expression.
    /// </summary>
    internal sealed class WriteLeftValue : ILeftValue
    {
        private readonly Func<IExpression, IExpression> mWriter;

        public WriteLeftValue(Func<IExpression, IExpression> writer)
        {
            mWriter = writer;
        }

        public void Assign(Runner runner, IExpression value)
        {
            mWriter(value).Compute(runner);
        }
    }
}
