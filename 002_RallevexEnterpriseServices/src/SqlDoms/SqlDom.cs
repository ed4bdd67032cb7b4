using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Entry point of the SqlDom: builds a dom tree into SQL text and parameters for a database.
    /// </summary>
    public static class SqlDom
    {
        public static SqlExecutor Build(ISqlDom dom, IMultiDbEnabled db)
        {
            BuildContext context = new BuildContext(DbFactory.GetFactory(db).CreateSqlDomProvider());
            dom.Build(context);
            return context.Build();
        }
    }
}
