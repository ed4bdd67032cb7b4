/*
 * Describes an INSERT ... SELECT into one DMO type. It pairs the target type with a DQueryDom that
 * supplies the rows and with a list of target column names. Build hands the whole statement to
 * DQuerySqlVisitor, and BuildJoin only prepares the joins of the source query.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    using System;
    using System.Collections.Generic;
    using Rallevex.Utils.TypeDescs;

    // SELECT数量要求和列匹配
    // 数据来源的DMO类型要和目标一致
    /// <summary>
    /// 表示一个使用选择查询的结果填充DMO数据库表的语句
    /// </summary>
    [Serializable]
    public sealed class DQInsertSelectDom : IDQStatement
    {
        private readonly ITypeDesc mDmoClass;
        private readonly DQueryDom mSelect;

        /// <summary>
        /// Converts the Type through TypeDesc.Get and passes the result to the other constructor.
        /// </summary>
        public DQInsertSelectDom(Type dmoClass, DQueryDom select)
            : this(TypeDesc.Get(dmoClass), select)
        {
        }

        public DQInsertSelectDom(ITypeDesc dmoClass, DQueryDom select)
        {
            mDmoClass = dmoClass;
            mSelect = select;
        }

        /// <summary>
        /// 要插入数据的DMO类型
        /// </summary>
        public ITypeDesc DmoClass
        {
            get { return mDmoClass; }
        }

        /// <summary>
        /// 作为数据源的查询语句
        /// </summary>
        public DQueryDom Select
        {
            get { return mSelect; }
        }

        /// <summary>
        /// Empty at construction; callers fill it through Columns.
        /// </summary>
        private readonly IList<string> mColumns = new List<string>();

        public IList<string> Columns 
        {
            get { return mColumns; }
        }

        public SqlExecutor Build()
        {
            return DQuerySqlVisitor.Build(this);
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitInsertSelect(this);
        }

        public void BuildJoin() {
            mSelect.BuildJoin();
        }
    }
}
