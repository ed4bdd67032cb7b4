/*
 * Expression nodes and clause parts of a parsed DQL statement, each with a Build method that turns
 * it into the domain query model under a shared DqlContext. CaseExpr and ThreeArgFunc return null
 * as soon as an operand builds to null, so a null spreads up the tree. RangePart instead throws
 * when its values are not constants. OrderByPart fills a DQueryDom's order-by list, and RangePart
 * yields a SelectRange. CaseExpr, NullRef, SubQueryExpr and ThreeArgFunc map to DQExpression
 * factory calls.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
    internal class CaseExpr : IExpression
    {
        private readonly IExpression mCaseExpression;
        private readonly IExpression[] mExprs;

        public CaseExpr(IExpression caseExpr, IExpression[] exprs)
        {
            mCaseExpression = caseExpr;
            mExprs = exprs;
        }

        public IExpression CaseExpression
        {
            get { return mCaseExpression; }
        }

        /// <summary>
        /// Returns the stored array itself, so changes made through it alter this node.
        /// </summary>
        public IExpression[] GetExprs()
        {
            return mExprs;
        }

        #region IExpressionTreeNode 成员

        public IDQExpression Build(DqlContext context)
        {
            // Branch expressions are built first, in order, and the first one that builds to null
            // makes the whole case null.
            var exprs = new IDQExpression[mExprs.Length];
            for (int i = 0; i < mExprs.Length; ++i)
            {
                IDQExpression arg = mExprs[i].Build(context);
                if (arg == null)
                {
                    return null;
                }
                exprs[i] = arg;
            }

            // Without a case operand the branches go to LogicCase; with one, the built operand and
            // the branches go to SimpleCase.
            if (mCaseExpression == null)
            {
                return DQExpression.LogicCase(exprs);
            }


            IDQExpression caseExpr = mCaseExpression.Build(context);
            if (caseExpr == null)
            {
                return null;
            }
            return DQExpression.SimpleCase(caseExpr, exprs);
        }

        #endregion
    }

    internal sealed class NullRef : IExpression
    {
        #region IExpressionTreeNode 成员

        public IDQExpression Build(DqlContext context)
        {
            return DQExpression.NULL;
        }

        #endregion
    }

    internal sealed class OrderByExpr
    {
        private readonly IExpression mExpr;
        private readonly bool mDesc;

        public OrderByExpr(IExpression expr, bool desc)
        {
            mExpr = expr;
            mDesc = desc;
        }

        public IExpression Expr
        {
            get { return mExpr; }
        }

        public bool Desc
        {
            get { return mDesc; }
        }

        public IDQOrderByExpression Build(DqlContext context)
        {
            // Unlike most nodes here, this passes a null built expression straight to
            // DQOrderByExpression.Create.
            return DQOrderByExpression.Create(Expr.Build(context), Desc);
        }
    }

    internal sealed class OrderByPart
    {
        #region 属性

        public System.Collections.Generic.IList<OrderByExpr> Expressions
        {
            get { return mExpressions; }
        }

        #endregion

        public void Build(DQueryDom result, DqlContext context)
        {
            foreach (OrderByExpr expr in Expressions)
            {
                result.OrderBy.Expressions.Add(expr.Build(context));
            }
        }

        private readonly System.Collections.Generic.IList<OrderByExpr> mExpressions =
            new Rallevex.Utils.Collections.LazyList<OrderByExpr, System.Collections.Generic.List<OrderByExpr>>();
    }

    internal class RangePart
    {
        private readonly IExpression mLen;
        private readonly IExpression mOffset;

        public RangePart(IExpression offset, IExpression len)
        {
            mOffset = offset;
            mLen = len;
        }

        public SelectRange Build(DqlContext context)
        {
            long offset;
            // A missing offset means 0. With no offset and length 20 the result is SelectRange(0,
            // 20); offset 10 and length 20 give SelectRange(10, 20).
            if (mOffset == null)
            {
                offset = 0;
            }
            else
            {
                offset = AsLong(mOffset, context);
            }
            long len = AsLong(mLen, context);
            return new SelectRange(offset, len);
        }

        private static long AsLong(IExpression expr, DqlContext context)
        {
            // Range values must build to a constant value reference, and anything else raises
            // DqlBuildException. Convert.ToInt64 then accepts any convertible value, so the string
            // "5" becomes 5 and a non-numeric string throws FormatException.
            var valFunc = expr.Build(context) as DQValueRefExpression;
            if (valFunc == null)
                throw new DqlBuildException("Range部分必须是整数。");
            return Convert.ToInt64(valFunc.Value);
        }
    }

    internal class SubQueryExpr : IExpression
    {
        private readonly SelectStatement mQuery;

        public SubQueryExpr(SelectStatement query)
        {
            mQuery = query;
        }

        public SelectStatement Query
        {
            get { return mQuery; }
        }

        #region IExpressionTreeNode 成员

        public IDQExpression Build(DqlContext context)
        {
            // The nested select is built with the same context as the outer statement.
            return DQExpression.SubQuery(mQuery.Build(context));
        }

        #endregion
    }

    internal class ThreeArgFunc : Func, IExpression
    {
        private readonly IExpression mArg1;
        private readonly IExpression mArg2;
        private readonly IExpression mArg3;

        public ThreeArgFunc(string name, IExpression arg1, IExpression arg2, IExpression arg3)
            : base(name)
        {
            mArg1 = arg1;
            mArg2 = arg2;
            mArg3 = arg3;
        }

        public IExpression Arg1
        {
            get { return mArg1; }
        }

        public IExpression Arg2
        {
            get { return mArg2; }
        }

        public IExpression Arg3
        {
            get { return mArg3; }
        }

        #region IExpressionTreeNode 成员

        public IDQExpression Build(DqlContext context)
        {
            // All three arguments are built before the name is checked. An unknown function name
            // still builds its arguments, and a null argument returns null before any name check
            // happens.
            IDQExpression arg1 = mArg1.Build(context);
            if (arg1 == null)
                return null;
            IDQExpression arg2 = mArg2.Build(context);
            if (arg2 == null)
                return null;
            IDQExpression arg3 = mArg3.Build(context);
            if (arg3 == null)
                return null;

            if (ParserBase.NameEquals("substr", Name))
            {
                return DQExpression.SubStr(arg1, arg2, arg3);
            }
            // Only substr is recognized with three arguments. This node keeps no source position,
            // so the exception carries Location(0, 0).
            throw new DqlSyntaxException("不认识的函数名'" + Name + "'或者参数数量不正确。", new Location(0, 0));
        }

        #endregion
    }
}
