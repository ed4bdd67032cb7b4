/*
 * Builds SQL for a field that refers to a field of another DMO class. It joins the referenced
 * class's table with a LEFT join on the conditions declared by this field, and it delegates the
 * column expression to the referenced field's own creator. Class infos, the field, the referenced
 * field and the referenced alias are all looked up on first use and cached in the mutable fields.
 * BuildJoin adds the join only once per alias pair. It then recurses into the referenced field
 * when that field needs a join too, so a chain of references builds a chain of joins.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.SqlCreators
{
    using Rallevex.EnterpriseServices.SqlDoms;
    using Rallevex.Utils;
    using Rallevex.Utils.TypeDescs;

    internal sealed class ReferenceToFieldSqlCreator : IDmoFieldSqlCreator
    {
        /// <summary>
        /// Only captures descriptors here; every DmoInfo lookup is deferred to the lazy properties
        /// below.
        /// </summary>
        public ReferenceToFieldSqlCreator(ITypeDesc dmoClass, IPropertyDesc dmoProp, ReferenceToAttribute attr)
        {
            PCheck.IsNotNullA(dmoClass, "dmoClass");
            PCheck.IsNotNullA(attr, "attr");
            PCheck.IsNotNullA(dmoProp, "dmoProp");

            mDmoClass = dmoClass;
            mRefClass = attr.RefDmoClass;
            mDmoProp = dmoProp;
            mRefProperty = attr.RefProperty;
        }

        private DmoInfo DmoInfo
        {
            get
            {
                return mDmoInfo ?? (mDmoInfo = DmoInfo.Get(mDmoClass));
            }
        }

        private DmoInfo RefInfo
        {
            get
            {
                return mRefInfo ?? (mRefInfo = DmoInfo.Get(mRefClass));
            }
        }

        private IDmoFieldInfo Field
        {
            get
            {
                return mField ?? (mField = DmoInfo.Fields[mDmoProp.Name]);
            }
        }

        private JoinAlias RefAlias
        {
            get
            {
                // The alias is made from the referenced class plus this field's join conditions
                // and then cached. BuildJoin's IsJointTo check and AddJoin therefore always
                // receive the same instance.
                return mRefAlias ?? (mRefAlias = new JoinAlias(RefInfo, GetJoinAttrs()));
            }
        }

        private IDmoFieldInfo RefField
        {
            get
            {
                return mRefField ?? (mRefField = RefInfo.Fields[mRefProperty]);
            }
        }

        public ColumnRef BuildExpression(JoinManager joinMan, JoinAlias alias, JoinAlias aliasPointTo)
        {
            // Returns the referenced field's column, read through RefAlias, with the caller's
            // alias passed as the alias it points to.
            return RefField.FieldSqlCreator.BuildExpression(joinMan, RefAlias, alias);
        }

        public void BuildJoin(JoinManager joinMan, JoinAlias selfAlias)
        {
            // Precondition: selfAlias must stand for this field's own class, not for the
            // referenced one.
            PCheck.Assert(selfAlias.GetDmoInfo(joinMan) == DmoInfo);

            // Skips the join when RefAlias is already joined to selfAlias, so repeated BuildJoin
            // calls add it only once.
            if (! joinMan.IsJointTo(RefAlias, selfAlias))
            {
                // A LEFT join keeps owner rows that have no match; in those rows the referenced
                // columns read as NULL.
                JoinTableSource join = joinMan.AddJoin(JoinType.Left, RefAlias, selfAlias);
                join.JoinCondition = GetJoinConditions(joinMan, selfAlias);
            }

            // The referenced field may itself need a join, for example another reference field. It
            // is built with RefAlias as its own alias, so the joins chain outward.
            if ((RefField.ActionFlags & DmoFieldActionFlags.NeedJoin) != 0)
            {
                RefField.FieldSqlCreator.BuildJoin(joinMan, RefAlias);
            }
        }

        private JoinCondition[] GetJoinAttrs()
        {
            return Field.GetJoinAttrs();
        }

        private ISqlDom GetJoinConditions(JoinManager joinMan, JoinAlias selfAlias)
        {
            JoinCondition[] attrs = GetJoinAttrs();
            // A reference field must declare at least one join condition; otherwise the assertion
            // fails.
            PCheck.Assert(attrs.Length > 0, "ReferenceTo字段至少定义一个Join属性");

            // A single condition is returned on its own. With two or more, each equality is added
            // to one SqlConditionGroup; for example, two join attributes give a group of two EQ
            // conditions.
            if (attrs.Length == 1)
            {
                return GetJoinCondition(joinMan, selfAlias, attrs[0]);
            }

            SqlConditionGroup conditions = new SqlConditionGroup();
            foreach (JoinCondition joinAttr in attrs)
            {
                conditions.Add(GetJoinCondition(joinMan, selfAlias, joinAttr));
            }

            return conditions;
        }

        private ISqlDom GetJoinCondition(JoinManager joinMan, JoinAlias selfAlias, JoinCondition joinAttr)
        {
            // LeftProp names a field of this field's class and RightProp names a field of the
            // referenced class.
            IDmoFieldInfo selfField = DmoInfo.Fields[joinAttr.LeftProp];
            IDmoFieldInfo refField = RefInfo.Fields[joinAttr.RightProp];

            // Either side may be a field that needs its own join, so those joins are added before
            // its expression is built.
            doBuildJoin(joinMan, selfAlias, selfField);
            doBuildJoin(joinMan, RefAlias, refField);

            // The left column belongs to the owner's alias and points to no alias; the right
            // column is read through RefAlias and points back to selfAlias.
            ISqlDom leftCol = selfField.FieldSqlCreator.BuildExpression(joinMan, selfAlias, JoinAlias.Empty);
            ISqlDom rightCol = refField.FieldSqlCreator.BuildExpression(joinMan, RefAlias, selfAlias);

            return SqlCondition.EQ(leftCol, rightCol);
        }

        /// <summary>
        /// Adds a join only for fields flagged NeedJoin; plain columns need none.
        /// </summary>
        private static void doBuildJoin(JoinManager joinMan, JoinAlias selfAlias, IDmoFieldInfo field)
        {
            if ((field.ActionFlags & DmoFieldActionFlags.NeedJoin) != 0)
                field.FieldSqlCreator.BuildJoin(joinMan, selfAlias);
        }

        private readonly ITypeDesc mDmoClass;
        private readonly ITypeDesc mRefClass;
        private readonly IPropertyDesc mDmoProp;
        private readonly string mRefProperty;

        /// <summary>
        /// Lazy caches, filled by the properties above on first access.
        /// </summary>
        private DmoInfo mDmoInfo;
        private DmoInfo mRefInfo;
        private IDmoFieldInfo mField;
        private JoinAlias mRefAlias;
        private IDmoFieldInfo mRefField;
    }
}
