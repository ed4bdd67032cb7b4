/*
 * Base for ALTER TABLE statements: Build writes "ALTER TABLE " and the table name through
 * AppendDBObject, and derived classes call it first and append the rest.
 */
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
    public abstract class AlterTableBase : ISqlDom
    {
        private readonly string mTable;

        protected AlterTableBase(string table)
        {
            mTable = table;
        }

        public string Table
        {
            get { return mTable; }
        }

        public virtual BuildStates Build(BuildContext context)
        {
            context.Append("ALTER TABLE ");
            context.AppendDBObject(Table);
            return BuildStates.None;
        }
    }
}
