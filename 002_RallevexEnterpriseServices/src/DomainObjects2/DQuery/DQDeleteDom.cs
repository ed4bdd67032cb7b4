/*
 * Describes a DELETE on one DMO type. The constructor wraps the type in a new JoinAlias inside a
 * single-source FROM, callers add conditions to Where, and Accept hands the statement to a
 * visitor.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    using System;

    /// <summary>
    /// 表示删除语句的实例
    /// </summary>
    [Serializable]
    public class DQDeleteDom : IDQStatement
    {
        //------------假造的函数定义---------
        private readonly DQFromDom mFrom;
        private readonly JoinAlias mAlias;
        //------------假造的函数定义完---------

        private readonly DQConditionedDom mWhere = new DQConditionedDom();

        //------------假造的函数定义---------
        public DQDeleteDom(Type dmoType)
        {
            // The alias is created here and used only for the FROM source, giving one table alias
            // per delete statement.
            mAlias = new JoinAlias(dmoType);
            mFrom = new DQFromDom (new DQDmoSource(mAlias));
        }
        //------------假造的函数定义完---------

        /// <summary>
        /// 正在删除的表
        /// </summary>
        public DQFromDom From
        {
            get { return mFrom; }
        }

        public DQConditionedDom Where
        {
            get { return mWhere; }
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitDelete(this);
        }

        public void BuildJoin()
        {
        }
    }
}
