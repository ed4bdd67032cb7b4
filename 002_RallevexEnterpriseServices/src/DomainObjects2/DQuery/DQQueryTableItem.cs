/*
 * Holds a query, a domain type and a list of property names, and converts them into a SqlDom
 * QueryTableItem. The SQL comes from building the query, the item name is the type's mapped
 * database object, and each property contributes its mapped database field. Clone gives the copy
 * its own query clone and name list.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.EnterpriseServices.DomainObjects2.SqlCreators;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public class DQQueryTableItem : ICloneable
    {
        private readonly List<string> mPropertyNames = new List<string>();

        public DQueryDom Query { get; set; }

        public Type QueryTableType { get; set; }

        public IList<string> PropertyNames
        {
            get { return mPropertyNames; }
        }

        /// <summary>
        /// Each property name must exist in the type's Fields with a MappedSqlFieldCreator; any
        /// other creator kind makes the as-cast null.
        /// </summary>
        internal Rallevex.EnterpriseServices.SqlDoms.QueryTableItem ToSqlDom(DbProviderType dbProvider, DbmsType dbms)
        {
            Rallevex.EnterpriseServices.SqlDoms.QueryTableItem item = new Rallevex.EnterpriseServices.SqlDoms.QueryTableItem();
            item.SqlDom = Query.Build(dbProvider, dbms);

            DmoInfo dmoInfo = DmoInfo.Get(QueryTableType);
            item.Name = dmoInfo.MappedDBObject;
            foreach (string propName in PropertyNames)
            {
                MappedSqlFieldCreator mappedCreator = dmoInfo.Fields[propName].FieldSqlCreator as MappedSqlFieldCreator;
                item.Fields.Add( mappedCreator.DBField );
            }

            return item;

        }

        #region ICloneable

        /// <summary>
        /// Query is cloned and names are copied into a fresh list; QueryTableType is the same Type
        /// reference.
        /// </summary>
        public object Clone()
        {
            DQQueryTableItem newItem = new DQQueryTableItem();
            newItem.Query = (DQueryDom)Query.Clone();
            newItem.QueryTableType = QueryTableType;

            foreach (string s in PropertyNames)
                newItem.PropertyNames.Add(s);

            return newItem;
        }

        #endregion
    }
}
