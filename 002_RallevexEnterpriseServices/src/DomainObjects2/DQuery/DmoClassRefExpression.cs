/*
 * Represents a whole domain-object class, reached through a join alias, as a query value that
 * expands to every column of that class. ResolveJoin looks up the class's DmoInfo and adds its
 * joins. It must run before Build, TypeConverter or the DmoInfo property, because all of them read
 * the resolved DmoInfo.
 */
#region Using Directives

using Rallevex.EnterpriseServices.DomainObjects2.SqlCreators;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Object = System.Object;
using Rallevex.Utils.TypeDescs;
using System;
using Rallevex.EnterpriseServices.DataForm;

#endregion

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    internal sealed class DmoClassRefExpression : IDQValueExpression
    {
        private readonly JoinAlias mAlias;
        /// <summary>
        /// This field is not serialized, so after deserialization it stays null until ResolveJoin
        /// runs again.
        /// </summary>
        [NonSerialized]
        private DmoInfo mDmoInfo;

        public DmoClassRefExpression(JoinAlias alias)
        {
            mAlias = alias;
        }

        public void ResolveJoin(JoinManager joinMan)
        {
            mDmoInfo = mAlias.GetDmoInfo(joinMan);

            DmoInfo.FieldSqlCreator.BuildJoin(joinMan, mAlias);
        }

        public DmoInfo DmoInfo
        {
            get
            {
                // Reading this property before ResolveJoin has run fails the check.
                PCheck.IsNotNull(mDmoInfo, "call Init() first");
                return mDmoInfo;
            }
        }


        #region IDQValueExpression Members

        public ISqlDom Build(JoinManager joinMan)
        {
            SelectColumnCollection retval = new SelectColumnCollection();
            // Columns are emitted field by field, one per mapped column. For example, fields
            // mapping 1 and 2 columns give three select columns in that order, which the class
            // TypeConverter reads back.
            foreach (IDmoFieldInfo field in DmoInfo.Fields)
            {
                for (int i = 0; i < field.MappedColumns; i++)
                {
                    retval.Add(field.FieldSqlCreator.BuildColumnExpression(joinMan, mAlias, i));
                }
            }
            return retval;
        }

        public IDmoTypeConverter TypeConverter
        {
            get
            {
                return DmoInfo.TypeConverter;
            }
        }

        public IDFFieldCore DFField
        {
            get { return null; }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Returns the same instance instead of a copy.
        /// </summary>
        public object Clone()
        {
            return this;
        }

        #endregion

        public void AppendQueryHash(DQueryDomHash hash)
        {
            mAlias.AppendQueryHash(hash);
        }

    }
}
