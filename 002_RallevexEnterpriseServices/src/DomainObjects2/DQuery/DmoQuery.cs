/*
 * Describes a query that returns whole rows of one DMO type, with FROM, WHERE, ORDER BY and a row
 * range. It is not built directly. Instead, NewBuild converts it into a DQueryDom that selects
 * every field of the root type by name and carries over the ORDER BY expressions and the range,
 * then builds that query. Clone copies the parts but keeps the same alias.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    using System;
    using Rallevex.EnterpriseServices.SqlDoms;
    using Rallevex.Utils;
    using Rallevex.Utils.Data;
    using PCheck = Rallevex.Utils.PCheck;
    using Rallevex.Utils.Collections;
    using Rallevex.Utils.TypeDescs;

    //-------------------
    /// <summary>
    /// 表示结果为查询DMO 表单行为的查询语句
    /// 这是一个完整的查询语句(SELECT ... FROM ... WHERE ...)的表示
    /// </summary>
    [Serializable]
    public sealed class DmoQuery : ICloneable, ISelectableQuery
    {
        /// <summary>
        /// The alias of the root DMO type; it feeds both the FROM source and the field list used
        /// for the select columns.
        /// </summary>
        private readonly JoinAlias mAlias;
        private readonly DQFromDom mFrom;
        private readonly DQConditionedDom mWhere;
        private readonly DQOrderBy mOrderBy;
        //----------------- 外部方法定义区 ---------------------
        //---构造函数
        /// <summary>
        /// 使用指定的查询表的查询语句构造对象
        /// </summary>
        public DmoQuery(Type dmoClass) : this(new JoinAlias(dmoClass))
        {

        }
        /// <summary>
        /// Defaults to every row.
        /// </summary>
        private SelectRange mRange = SelectRange.All;

        /// <summary>
        /// Each part starts empty; conditions and ordering are added through Where and OrderBy.
        /// </summary>
        internal DmoQuery(JoinAlias alias)
        {
            mAlias = alias;
            mFrom = new DQFromDom(new DQDmoSource(mAlias));
            mWhere = new DQConditionedDom();
            mOrderBy = new DQOrderBy();
        }

        private DmoQuery(JoinAlias alias, DQFromDom from,
            DQConditionedDom where, DQOrderBy orderBy)
        {
            mAlias = alias;
            mFrom = from;
            mWhere = where;
            mOrderBy = orderBy;
        }

        public Type RootType 
        {
            get {
                // Taken from the alias's DMO class as its .NET type.
                return mAlias.DmoSource.DmoClass.NeedDotNetType();
            }
        }

        public DQConditionedDom Where
        {
            get { return mWhere; }
        }

        public DQOrderBy OrderBy
        {
            get { return mOrderBy; }
        }

        public SelectRange Range {
            get { return mRange; }
            set { mRange = value; }
        }

        /// <seealso cref="DQDataReader"/>
        /// <seealso cref="DmoDataReader"/>
        public SqlExecutor NewBuild(IMultiDbEnabled db) {
            return ConvertToDQuery().NewBuild(db);
        }
        
        private DQueryDom ConvertToDQuery() {
            // mFrom and Where are passed as they are, without cloning here.
            DQueryDom query = new DQueryDom(mFrom, Where);

            // Adds one select column per field of the root type, named after the field, in the
            // order the alias's DmoSource lists them.
            foreach (IDmoFieldInfo fieldInfo in mAlias.DmoSource.Fields) {
                query.Columns.Add(DQSelectColumn.Field(fieldInfo.Name));
            }

            // Adds each ORDER BY expression of this query to the new query's list.
            OrderBy.Expressions.EForEach(query.OrderBy.Expressions.Add);
            // Copies the range, so the converted query asks for the same slice of rows.
            query.Range = Range;
            return query;
        }

        //----------------- 外部方法定义区完 ---------------------
        public DmoQuery Clone()
        {
            // The alias is shared while FROM, WHERE and ORDER BY are cloned. Range is copied
            // through the object initializer because the private constructor does not take it.
            return new DmoQuery(mAlias, (DQFromDom)mFrom.Clone(), 
                (DQConditionedDom)Where.Clone(), (DQOrderBy)OrderBy.Clone()) 
                      { Range = Range };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
       
    }
    //-------------------
}
//-----------
// EOF
