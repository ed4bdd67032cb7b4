/*
 * Pairs one target field with its value expression for an UPDATE or INSERT statement; the visitor
 * given to Accept writes the SQL.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// One "property = value" of an UPDATE, or one column and its value of an INSERT.
    /// </summary>
    [Serializable]
    public sealed class DQUpdateColumn : IDQueryDom
    {
        private readonly IDQExpression mProp;
        private readonly IDQExpression mValue;

        public DQUpdateColumn(string propName, IDQExpression value)
        {
            PCheck.IsNotNullA(propName, "propName");
            PCheck.IsNotNullA(value, "value");
            // The property name becomes a field of the root source.
            mProp = DQExpression.Field(propName);
            mValue = value;
        }

        public IDQExpression Prop
        {
            get { return mProp; }
        }

        public IDQExpression Value
        {
            get { return mValue; }
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            // DQueryHashVisitor throws NotCacheableException here, so a statement with update
            // columns never gets a cache key.
            visitor.VisitUpdateColumn(this);
        }
    }
}
