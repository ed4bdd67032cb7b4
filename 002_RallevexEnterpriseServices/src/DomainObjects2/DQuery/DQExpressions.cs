/*
 * Query-tree leaves that carry a .NET value into generated SQL. DQValueRefExpression stores the
 * value, an optional declared type and a converter to the database form. The SQL visitor reads the
 * value through ConvertToDBValue and emits it as a variable or as null. DQConstValueExpression
 * differs only in dispatching to VisitConstValue, which hands the value to AppendConstValue
 * instead.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    using System;
    using Rallevex.EnterpriseServices.SqlDoms;

    [Serializable]
    public class DQValueRefExpression : IDQExpression, ICloneable, IDQueryDom {
        private readonly Func<object, object> mToDB;
        private readonly Type mExpressionType;
        private readonly object mValue;

        public DQValueRefExpression(object value, Type expressionType = null, Func<object, object> toDB = null) {
            mValue = value;
            mExpressionType = expressionType;
            // Without a converter, GenericToDbConverter.Convert is used. Conversion runs on each
            // ConvertToDBValue call, not here, so the stored value stays unconverted.
            mToDB = toDB ?? new Func<object, object>(GenericToDbConverter.Convert);
        }

        public void ResolveJoin(JoinManager joinMan) {
        }

        public ISqlDom Build(JoinManager joinMan) {
            return SqlExpression.Value(ConvertToDBValue());
        }

        internal object ConvertToDBValue() {
            return mToDB(Value);
        }

        public object Value {
            get {
                return mValue;
            }
        }

        public object Clone() {
            return new DQValueRefExpression(Value, mExpressionType, mToDB);
        }


        public virtual void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitValueRef(this);
        }

        public Type ExpressionType {
            get {
                // The declared type wins; otherwise the value's runtime type is used, and the
                // result is null when the value is null too.
                return this.mExpressionType ?? (this.mValue != null ? this.mValue.GetType() : null);
            }
        }
    }

    [Serializable]
    public sealed class DQConstValueExpression : DQValueRefExpression {
        public DQConstValueExpression(object value, Func<object, object> toDB) : base(value, null, toDB) {
        }

        public override void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitConstValue(this);
        }
    }
}
