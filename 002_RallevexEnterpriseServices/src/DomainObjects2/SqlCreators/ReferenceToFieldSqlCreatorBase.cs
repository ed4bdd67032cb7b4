/*
 * Builds the left join that a reference-to field needs. It is given the current object's class,
 * the referring property and its attribute. It looks up the metadata of both classes, the field
 * and an alias for the referenced table only when first read, then caches them. BuildJoin is the
 * entry point and adds the referenced table to the join manager once. It then sets the join's ON
 * condition from GetJoinConditions, which turns each of the field's join pairs into column
 * equalities through GetJoinCondition.
 */
using System.Collections.Generic;
using System.Linq;
using Rallevex.Utils.TypeDescs;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.SqlCreators
{
    // 对应SD6.0 DataObjectSQLFunc.CreateReferencTo
    internal abstract class ReferenceToFieldSqlCreatorBase
    {
        #region 字段
        // 当前Dmo的Type
        //（DmoInfo可以从TypeDesc获取，为了避免过早实始化DmoInfo，所以
        // 一开始保存Type）
        private readonly ITypeDesc mDmoClass;
        // ReferenceTo引用Dmo的Type
        private readonly ITypeDesc mRefClass;
        // ReferenceTo属性本身
        private readonly IPropertyDesc mDmoProp;

        // 延迟初始化
        private DmoInfo mDmoInfo;
        private DmoInfo mRefInfo;
        private IDmoFieldInfo mField;
        // 关于Field的关联表的Alias
        private JoinAlias mRefAlias;
        #endregion // 字段

        #region 构造函数
        protected ReferenceToFieldSqlCreatorBase(ITypeDesc dmoClass, IPropertyDesc dmoProp,
            ReferenceToBaseAttribute attr)
        {
            // All three arguments are required. The referenced class is read from the attribute
            // here, and the attribute itself is not kept.
            PCheck.IsNotNullA(dmoClass, "dmoClass");
            PCheck.IsNotNullA(attr, "attr");
            PCheck.IsNotNullA(dmoProp, "dmoProp");
            mDmoClass = dmoClass;
            mRefClass = attr.RefDmoClass;
            mDmoProp = dmoProp;
        }
        #endregion // 构造函数

        #region 延迟初始化的属性
        // 当前Dmo的DmoInfo
        protected DmoInfo DmoInfo
        {
            get
            {
                if (mDmoInfo == null)
                {
                    // The first read resolves the metadata from the stored type description; later
                    // reads return the cached instance.
                    mDmoInfo = DmoInfo.Get(mDmoClass);
                }
                return mDmoInfo;
            }
        }

        // Dmo引用了的Dmo的DmoInfo
        protected DmoInfo RefInfo
        {
            get
            {
                if (mRefInfo == null)
                {
                    mRefInfo = DmoInfo.Get(mRefClass);
                }
                return mRefInfo;
            }
        }

        // 当前Dmo本身的Field
        protected IDmoFieldInfo Field
        {
            get
            {
                if (mField == null)
                {
                    // Looked up by the referring property's name, so that property must be one of
                    // the current class's mapped fields.
                    mField = this.DmoInfo.Fields[mDmoProp.Name];
                }
                return mField;
            }
        }

        // 引用表的表名
        protected JoinAlias RefAlias
        {
            get
            {
                if (mRefAlias == null)
                {
                    // The alias is built from the referenced class and this field's join pairs.
                    // BuildJoin uses it both to test whether the table is already joined and to
                    // add the join.
                    mRefAlias = new JoinAlias(RefInfo, GetJoinAttrs());
                }
                return mRefAlias;
            }
        }

        #endregion

        /// <summary>
        /// Shared by RefAlias and GetJoinConditions, so the alias and the ON condition come from
        /// the same pairs.
        /// </summary>
        private JoinCondition[] GetJoinAttrs()
        {
            return Field.GetJoinAttrs();
        }

        // 获取表连接条件
        // join attrs是通过ReferenceTo属性上的JoinAttrAttribute定义的数组，
        // 这些信息表达了两方面的内容：
        // 一是当前查询（比如GetEmployee）的关联表的表名（比如Employee和Salary Join的时候
        // Salary的表名就是Employee）
        // 二是当前Dmo的字段与关联Dmo（比如Salary和EmployeeID是关联的，因为EmployeeID是对其它
        // 表的引用，所以这是一个ReferenceTo）的字段是如何对应的，这样才可以建立join condition。
        //
        // parm: selfAlias可以用来获取当前查询的表名，
        // 也就是在同一次找到的关联关系也绑定在该条件下。见DQLTableColumnSqlCreator对该方法的调用。
        //
        // Field.GetJoinAttrs()对应于SD6.0中的DataObjectSQLFunc.GetJoinAttrs(pRef DataObjectField)
        private ISqlDom GetJoinConditions(JoinManager joinMan, JoinAlias selfAlias)
        {
            JoinCondition[] joinAttrs = GetJoinAttrs();
            // An empty pair list fails here. One pair returns its condition directly; more pairs
            // are collected into a condition group, for example two pairs give a group of two
            // conditions.
            PCheck.Assert(joinAttrs.Length > 0, "ReferenceTo字段至少定义一个Join属性");
            if (joinAttrs.Length == 1)
            {
                return GetJoinCondition(joinMan, selfAlias, joinAttrs[0]);
            }
            else
            {
                SqlConditionGroup conditionGroup = new SqlConditionGroup();
                foreach (JoinCondition joinAttr in joinAttrs)
                {
                    conditionGroup.Add(GetJoinCondition(joinMan, selfAlias, joinAttr));
                }
                return conditionGroup;
            }
        }

        /// <summary>
        /// Only fields carrying the NeedJoin flag add their own join; the test is a bitwise AND, so
        /// other flags on the field do not affect it.
        /// </summary>
        private static void doBuildJoin(JoinManager joinMan, JoinAlias selfAlias, IDmoFieldInfo field)
        {
            // 只有当前Field为EntityKey时才进行relate，对应于SD6.0的487行
            if ((field.ActionFlags & DmoFieldActionFlags.NeedJoin) != 0)
            {
                field.FieldSqlCreator.BuildJoin(joinMan, selfAlias);
            }
        }

        // 创建两边属性的field的对应column列的表达式然后建立等于条件，
        // 对应于SD60的DataObjectSQLFunc.ModifyJoinCondition
        private ISqlDom GetJoinCondition(JoinManager joinMan, JoinAlias selfAlias, JoinCondition joinAttr)
        {
            // 对应于SD6.0中对RelateCondition.PropertyView的Show，也就是将属性用具体的
            // 表达式表达出来。
            IDmoFieldInfo leftField = DmoInfo.Fields[joinAttr.LeftProp];
            IDmoFieldInfo rightField = RefInfo.Fields[joinAttr.RightProp];
            // Both sides must map to the same number of columns, because column i of the left
            // field is paired with column i of the right field.
            PCheck.Assert(leftField.MappedColumns == rightField.MappedColumns, "Internal error: 58cae81d-ae0e-4920-85e1-056d7decba6b");

            // Each side joins against its own alias: the left field against the current query's
            // alias, the right field against the referenced table's alias.
            doBuildJoin(joinMan, selfAlias, leftField);
            doBuildJoin(joinMan, RefAlias, rightField);

            // One equality per mapped column. A field mapped to two columns yields left0 = right0
            // AND left1 = right1, while a single column returns the bare equality with no AND.
            List<ISqlDom> conditions = new List<ISqlDom>(leftField.MappedColumns);
            for (int colIndex = 0; colIndex < leftField.MappedColumns; ++colIndex)
            {
                ISqlDom fieldColumn1 = leftField.FieldSqlCreator.BuildColumnExpression(joinMan, selfAlias, colIndex);
                ISqlDom fieldColumn2 = rightField.FieldSqlCreator.BuildColumnExpression(joinMan, RefAlias, colIndex);
                conditions.Add(SqlCondition.EQ(fieldColumn1, fieldColumn2));
            }
            if (conditions.Count == 1)
            {
                return conditions[0];
            }
            else
            {
                return SqlCondition.And(conditions.ToArray());
            }
        }

        // 将ReferenceTo引用的表连接到Join管理器joinMan中
        public virtual void BuildJoin(JoinManager joinMan, JoinAlias selfAlias)
        {
            // selfAlias must resolve to the very same metadata instance as this creator's class;
            // this is a reference check, not an equality check.
            PCheck.Assert(ReferenceEquals(selfAlias.GetDmoInfo(joinMan), DmoInfo));
            // Once the alias is joined, later calls add nothing, so the condition is built only
            // the first time.
            if (!joinMan.IsJoined(RefAlias))
            {
                // The join is added before its condition is built and assigned. GetJoinConditions
                // may add further joins to joinMan for the paired fields.
                JoinTableSource join = joinMan.AddJoin(JoinType.Left, RefAlias);

                // DataObjectSQLFunc.RelateTable中会调用CurrentRelateCondition.IJoinDataObject.GetJoinCondition
                // 这个是创建具体的join condition
                join.JoinCondition = GetJoinConditions(joinMan, selfAlias);
            }
        }
    }
}
