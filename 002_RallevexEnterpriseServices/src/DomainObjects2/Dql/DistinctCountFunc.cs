/*
 * Builds a DQL count over its argument by calling DQExpression.Count with true as the second
 * argument; if the argument builds to null, the result is null as well.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
    internal class DistinctCountFunc : IExpression
    {
        private readonly IExpression mArg;

        public DistinctCountFunc(IExpression arg)
        {
            mArg = arg;
        }

        public IExpression Arg
        {
            get { return mArg; }
        }

        #region IExpressionTreeNode 成员

        public IDQExpression Build(DqlContext context)
        {
            IDQExpression arg = Arg.Build(context);
            if (arg == null) return null;
            return DQExpression.Count(arg, true);
        }

        #endregion
    }
}
