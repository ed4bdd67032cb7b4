/*
 * Abstract bases shared by SQL DOM nodes. NotableCondition holds a sub-expression plus a Not flag
 * and leaves Build to its subclasses. BinSqlDomBase holds fixed left and right operands for binary
 * nodes and does not itself implement ISqlDom.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    #region SqlDom Basic classes

    /// <summary>
    /// Sql Condition,供SqlDom内部的依赖使用的虚拟基类
    /// </summary>
    [Serializable]
    internal abstract class NotableCondition : ISqlDom
    {
        /// <summary>
        /// Can be changed after construction through Not, unlike the expression, which is fixed
        /// once set.
        /// </summary>
        private bool mNot;
        private readonly ISqlDom mExpression;

        public abstract BuildStates Build(BuildContext context);

        internal NotableCondition(bool not, ISqlDom expression)
        {
            mNot = not;
            mExpression = expression;
        }

        public bool Not
        {
            get { return mNot; }
            set { mNot = value;}
        }

        public ISqlDom Expression
        {
            get { return mExpression; }
        }
    }

    /// <summary>
    /// BinSqlDom基类，供内部使用，不需要暴露出来
    /// </summary>
    [Serializable]
    internal abstract class BinSqlDomBase
    {
        private readonly ISqlDom mLeft;
        private readonly ISqlDom mRight;

        protected BinSqlDomBase(ISqlDom left, ISqlDom right)
        {
            mLeft = left;
            mRight = right;
        }

        public ISqlDom Left
        {
            get { return mLeft; }
        }

        public ISqlDom Right
        {
            get { return mRight; }
        }
    }
    #endregion
}
