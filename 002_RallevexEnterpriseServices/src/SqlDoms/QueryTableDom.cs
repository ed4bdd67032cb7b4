/*
 * Builds a SQL WITH clause: the keyword followed by its items, joined by commas.
 */
using Rallevex.Utils;
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    public class QueryTableDom : ISqlDom
    {
        public SqlDomCollection<QueryTableItem> Items
        {
            get { return mItems; }
        }

        public BuildStates Build(BuildContext context)
        {
            context.Append("with ");
            Items.Build(context);
            return BuildStates.None;
        }

        /// <summary>
        /// The collection's "," separator goes between items when it builds.
        /// </summary>
        private SqlDomCollection<QueryTableItem> mItems = new SqlDomCollection<QueryTableItem>(",", 100);
    }
}
