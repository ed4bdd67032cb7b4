using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// An unbound parameter of the given database type; its value is set later on the built
    /// SqlExecutor by position.
    /// </summary>
    [Serializable]
    public sealed class DQParameterExpression : IDQExpression
    {
        private readonly MetaType mType;

        public DQParameterExpression(MetaType dbType)
        {
            PCheck.IsNotNullA(dbType, "dbType");
            mType = dbType;
        }

        public MetaType Type
        {
            get { return mType; }
        }

        public void ResolveJoin(JoinManager joinMan)
        {
        }

        /// <summary>
        /// Parameters are written only by DQuerySqlVisitor.
        /// </summary>
        public ISqlDom Build(JoinManager joinMan)
        {
            throw new NotSupportedException("DQParameterExpression is built through DQuerySqlVisitor only");
        }

        public object Clone()
        {
            return this;
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitParameter(this);
        }

        public Type ExpressionType
        {
            get { return mType.DotNetType.NeedDotNetType(); }
        }
    }
}
