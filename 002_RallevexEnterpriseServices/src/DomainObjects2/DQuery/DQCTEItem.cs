/*
 * Holds one common table expression for a domain query: the subquery that fills it, the
 * domain-object type whose mapping gives the table and column names, and the property names chosen
 * as its columns. ToSqlDom turns it into a SQL DOM QueryTableItem for a given provider and DBMS.
 * Clone copies it with a cloned subquery, and Accept hands it to a query visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2.SqlCreators;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQCTEItem : ICloneable, IDQueryDom
    {
        private readonly string[] mPropertyNames;
        private readonly SubQueryExpression mQuery;
        private readonly Type mQueryTableType;

        public DQCTEItem(SubQueryExpression query, Type cteType, IEnumerable<string> propertyNames)
        {
            mQuery = query;
            mQueryTableType = cteType;
            // ToArray takes a snapshot, so later changes to the caller's sequence do not reach
            // this item; a null sequence throws here.
            mPropertyNames = propertyNames.ToArray();
        }

        public SubQueryExpression Query
        {
            get { return mQuery; }
        }

        public Type QueryTableType
        {
            get { return mQueryTableType; }
        }

        public IEnumerable<string> PropertyNames
        {
            get { return mPropertyNames; }
        }

        internal QueryTableItem ToSqlDom(DbProviderType dbProvider, DbmsType dbms)
        {
            var result = new QueryTableItem();
            result.SqlDom = Query.Query.Build(dbProvider, dbms);
            var dmoInfo = DmoInfo.Get(QueryTableType);
            result.Name = dmoInfo.MappedDBObject;
            foreach (string name in PropertyNames)
            {
                // Column order follows PropertyNames. The cast throws InvalidCastException when a
                // property's field creator is not a MappedSqlFieldCreator.
                var field = (MappedSqlFieldCreator) dmoInfo.Fields[name].FieldSqlCreator;
                result.Fields.Add(field.DBField);
            }
            return result;
        }

        #region ICloneable Members

        public object Clone()
        {
            return new DQCTEItem((SubQueryExpression) Query.Clone(), QueryTableType, PropertyNames);
        }

        #endregion

        #region IDQueryDom Members

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitCTEItem(this);
        }

        #endregion
    }
}
