using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Aggregate function of one argument: SUM, MIN, MAX or AVG.
    /// </summary>
    [Serializable]
    public sealed class OneArgFunctionExpression : CompoundExpressionBase, IDQExpression
    {
        private readonly string mFunc;

        public OneArgFunctionExpression(string func, IDQExpression inner)
            : base(inner)
        {
            mFunc = func;
        }

        public string Func
        {
            get { return mFunc; }
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            FunctionDom func = new FunctionDom();
            func.Name = mFunc;
            func.Arguments.Add(Inner.Build(joinMan));
            return func;
        }

        public object Clone()
        {
            return new OneArgFunctionExpression(mFunc, (IDQExpression)Inner.Clone());
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitAggregateFunction(this);
        }

        /// <summary>
        /// Nullable, since an aggregate over no rows is null; AVG gives decimal.
        /// </summary>
        public Type ExpressionType
        {
            get
            {
                Type type = mFunc == "AVG" ? typeof(decimal) : Inner.ExpressionType;
                return type == null ? null : type.MakeNullableType();
            }
        }
    }
}
