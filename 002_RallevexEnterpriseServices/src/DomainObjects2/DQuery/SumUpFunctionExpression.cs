using System;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Running total. SQL fetches the field unchanged, and rows are accumulated on the client
    /// through FilterValue.
    /// </summary>
    [Serializable]
    internal sealed class SumUpFunctionExpression : IDQExpression, IFilterDQExpression, IWithDFField
    {
        private readonly IDQExpression mRefExpr;
        private IDFFieldCore mDFField;
        private object mSum;
        private Func<object, object, object> mSumService;

        public SumUpFunctionExpression(IDQExpression refExpression)
        {
            mRefExpr = refExpression;
        }
        public void ResolveJoin(JoinManager joinMan)
        {

            // The referenced expression must be resolved before its DF field can be read.
            mRefExpr.ResolveJoin(joinMan);

            mDFField = mRefExpr.GetDFField();

            if (mDFField != null && mDFField.Prompt != null)
            {
                // The prompt gets a "cumulative" suffix so the column is labelled as a running
                // total.
                mDFField = new PromptDFFieldWrap(mDFField, mDFField.Prompt + "的累计");
            }
        }

        public IDQExpression RefExpr
        {
            get
            {
                return mRefExpr;
            }
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return mRefExpr.Build(joinMan);
        }

        public IDFFieldCore DFField
        {
            get
            {
                return mDFField;
            }
        }

        public object Clone()
        {
            return new SumUpFunctionExpression((IDQExpression)mRefExpr.Clone());
        }

        /// <summary>
        /// Resets the total, then pre-adds the rows skipped by the offset so that paged results
        /// continue the sum.
        /// </summary>
        public void Prepare(DQueryDom dquery, IDmoSessionService session)
        {
            Reset();

            // With no offset, or when the database supports offset, nothing needs pre-adding.
            if (dquery.Range.Offset == 0 || DbFactory.GetSqlFeatures(session).HasFlag(SqlFeatures.SupportOffset))
            {
                // 适用情况：用户在Linq合并时会忽略QSearch切割的Take参数，导致出现额外的结果行
            }
            else
            {
                // The clone selects only this field from the first Offset rows. For example,
                // offset 20 fetches TOP 20 and sums them.
                DQueryDom newDQ = (DQueryDom)dquery.Clone();
                newDQ.Columns.Clear();
                newDQ.Columns.Add(DQSelectColumn.Create((IDQExpression)mRefExpr.Clone(), "field"));
                newDQ.Range = SelectRange.Top(dquery.Range.Offset);

                using (IDQDataReader objReader = ((IDmoSession)session).ExecuteReader(newDQ))
                {
                    while (objReader.Read())
                    {
                        Add(objReader[0]);
                    }
                }
            }
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            RefExpr.Accept(visitor);
        }

        private Func<object, object, object> SumService
        {
            get
            {
                // Built lazily on the first Add, from the expression type.
                return mSumService ?? (mSumService = Create(TypeDesc.Get(ExpressionType)));
            }
        }

        public Type ExpressionType
        {
            get
            {
                return RefExpr.ExpressionType;
            }
        }

        public object FilterValue(object val)
        {
            return Add(val);
        }

        private object Add(object val)
        {
            return mSum = SumService(mSum, val);
        }

        private static Func<object, object, object> Create(ITypeDesc t)
        {
            // Only decimal, int and Money<T> are supported; any other type fails.
            if (t.Kind == TypeKind.Decimal)
                return AddDecimal;
            else if (t.Kind == TypeKind.Int)
                return AddInt;
            else
            {
                Type innerType;
                if (Money.IsMoneyType(t, out innerType))
                {
                    // AddMoney is generic over the money's inner type, so it is bound by
                    // reflection.
                    return (Func<object, object, object>)
                        Delegate.CreateDelegate(typeof(Func<object, object, object>),
                            mAddMoney.MakeGenericMethod(innerType));
                }
                else
                {
                    PCheck.Fail("SumUp函数不支持类型" + t.FullName);
                    throw new RallevexLibException("Internal error: d2bfa23a-75ec-4579-86ab-8023ca3bd4a5");
                }
            }
        }

        private static readonly System.Reflection.MethodInfo mAddMoney = typeof(SumUpFunctionExpression).GetMethod("AddMoney", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
        private static object AddDecimal(object x, object y)
        {
            // A null input adds nothing. If the first value is null, the total starts at zero.
            if (x == null)
                return y ?? (object)0m;
            else if (y == null)
                return x;
            else
                return ((decimal)x + (decimal)y);
        }

        private static object AddInt(object x, object y)
        {
            if (x == null)
                return y ?? (object)0;
            else if (y == null)
                return x;
            else
                return ((int)x + (int)y);
        }

        private static object AddMoney<TID>(object x, object y)
        {
            if (x == null)
                return y ?? (object)(Money<TID>)0m;
            else if (y == null)
                return x;
            else
                return ((Money<TID>)x + (Money<TID>)y);
        }

        private void Reset()
        {
            mSum = null;
        }

        [Obsolete]
        public object NullValue
        {
            get
            {
                return null; // 与原来保持兼容
            }
        }
    }
}
