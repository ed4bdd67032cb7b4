using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Empties a table the way the provider does it (TRUNCATE TABLE for SQL Server).
    /// </summary>
    [Serializable]
    public sealed class TruncateTableDom : ISqlDom
    {
        private readonly string mTable;
        private readonly bool mIgnoreNotExist;

        /// <param name="table">table name</param>
        /// <param name="ignoreNotExist">true: a missing table is no error</param>
        public TruncateTableDom(string table, bool ignoreNotExist)
        {
            mTable = table;
            mIgnoreNotExist = ignoreNotExist;
        }

        public BuildStates Build(BuildContext context)
        {
            return context.Provider.BuildTruncateTable(context, new TableTableSource(mTable), mIgnoreNotExist);
        }
    }
}
