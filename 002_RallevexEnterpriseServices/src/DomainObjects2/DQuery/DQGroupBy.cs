/*
 * Keeps the expressions of a GROUP BY clause and writes them into a SqlDoms GroupByDom. Build
 * handles the expressions in list order, so the SQL groups by them in the order they were added.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    using System;
    using System.Collections.Generic;
    using Rallevex.EnterpriseServices.SqlDoms;
    using PCheck = Rallevex.Utils.PCheck;
    using Rallevex.Utils.Collections;

    /// <summary>
    /// 表示查询中的 GROUP BY 部分
    /// </summary>
    [Serializable]
    public sealed class DQGroupBy : IDQueryDom
    {
        //-------------------
        //外部函数实现
        private readonly CloneableCollection<IDQExpression> mExpressions;

        /// <summary>
        /// 创建一个新的 GROUP BY 的语句
        /// </summary>
        public DQGroupBy()
        {
            mExpressions = new CloneableCollection<IDQExpression>();
        }

        /// <summary>
        /// 得到正被汇总(GROUP BY) 的表达式列表引用
        /// </summary>
        public IList<IDQExpression> Expressions
        {
            get { return mExpressions; }
        }

        //-------------------
        //内部函数实现
        //通过指定连接管理器 JoinManager 得到要比较的 Select 语句
        //select 用于得到被汇总的字段
        internal void Build(JoinManager joinMan, GroupByDom groupByDom)
        {
            // For each expression, ResolveJoin runs just before Build, so its joins are resolved
            // against joinMan before its SQL form is made.
            foreach ( IDQExpression groupExpr in Expressions) 	
            { 
                groupExpr.ResolveJoin(joinMan);
                groupByDom.Expressions.Add(groupExpr.Build(joinMan));
            }
        }


        private DQGroupBy(DQGroupBy from)
        {
            // Used by Clone; the copy gets its collection from CloneableCollection.Clone.
            mExpressions = from.mExpressions.Clone();
        }

        public object Clone()
        {
            return new DQGroupBy(this);
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitGroupBy(this);
        }
    }
}
//-----------
// EOF
