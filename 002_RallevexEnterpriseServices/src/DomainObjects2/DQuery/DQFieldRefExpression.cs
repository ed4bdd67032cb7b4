/*
 * Refers to a named field of a domain object under a join alias. Construction only stores the
 * alias and the name. ResolveJoin gets the object metadata through the alias, rejects unknown
 * fields, caches the field metadata, SQL creator, DF field and null value, then registers the join
 * the field needs. Build, ExpressionType and NullValue read that cached state, so ResolveJoin must
 * run first. Clone copies only the alias and name, so a copy must be resolved again.
 */
using System;
using System.Linq;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQFieldRefExpression : IDQExpression, IWithDFField
    {
        private readonly string mField;
        private readonly JoinAlias mAlias;
        /// <summary>生成SQL的方法</summary>
        [NonSerialized]
        private IDmoFieldSqlCreator mSqlCreator;
        [NonSerialized]
        private IDFFieldCore mDFField;
        /// <summary>
        /// Set in Parse and read by ExpressionType; it stays null until ResolveJoin runs.
        /// </summary>
        [NonSerialized]
        public IDmoFieldInfo mDmoField;
        /// <summary>
        /// Copied from the field metadata in Parse and null before that.
        /// </summary>
        private object mNullValue;

        public DQFieldRefExpression(JoinAlias alias, string field)
        {
            mAlias = alias;
            mField = field;
        }

        public void ResolveJoin(JoinManager joinMan)
        {
            // Parse must set mSqlCreator before SqlCreator.BuildJoin is called on it, so these
            // steps cannot be reordered.
            DmoInfo dmoinfo = Alias.GetDmoInfo(joinMan);
            Parse(dmoinfo, mField);
            SqlCreator.BuildJoin(joinMan, Alias);
        }

        public string Field
        {
            get
            {
                return mField;
            }
        }

        public JoinAlias Alias
        {
            get
            {
                return mAlias;
            }
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            // The creator renders the field for Alias, with JoinAlias.Empty as the third argument.
            return mSqlCreator.BuildExpression(joinMan, Alias, JoinAlias.Empty);
        }

        private IDmoFieldSqlCreator SqlCreator
        {
            get
            {
                return mSqlCreator;
            }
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
            return new DQFieldRefExpression(Alias, mField);
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitFieldRef(this);
        }

        private void Parse(DmoInfo dmoInfo, string colExpr)
        {
            // An unknown field name throws, with a message naming the object class and the field.
            if (dmoInfo.Fields.Contains(colExpr) == false)
            {
                throw new Exception(string.Format("对象{0}没有定义字段{1}", dmoInfo.DmoClass.FullName, colExpr));
            }
            mDmoField = dmoInfo.Fields[colExpr];
            mSqlCreator = mDmoField.FieldSqlCreator;
            // May be null when the class has no DF field of that name or DFInfo raises
            // RallevexLibException.
            mDFField = GetDFFieldInfo(dmoInfo.DmoClass, colExpr);
            mNullValue = dmoInfo.Fields[colExpr].NullValue;
        }

        /// <summary>
        /// Returns null when the field has no DF counterpart. RallevexLibException from DFInfo is also
        /// turned into null rather than passed on.
        /// </summary>
        private static IDFField GetDFFieldInfo(ITypeDesc dfClass, string prop)
        {
            try
            {
                IDFField f;
                if (DFInfo.Get(dfClass).Fields.TryGetValue(prop, out f))
                    return f;
                // CompliedLib的表达式中指向的字段不是数据表字段，故不能生成df字段
            }
            catch (RallevexLibException)
            {
                // CompliedLib的表达式中指向的字段不是数据表字段，故不能生成df字段
                return null;
            }

            return null;
        }

        public Type ExpressionType
        {
            get
            {
                // Derived from the resolved field type through NeedDotNetType, so it is available
                // only after ResolveJoin.
                return mDmoField.FieldType.NeedDotNetType();
            }
        }

        public object NullValue
        {
            get
            {
                return mNullValue;
            }
        }
    }
}
