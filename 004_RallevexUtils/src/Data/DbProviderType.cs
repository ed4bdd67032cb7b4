namespace Rallevex.Utils.Data
{
    /// <summary>
    /// ADO.NET provider used to reach a database. The distinct values run 0..n-1 without gaps
    /// (callers index arrays by them). Other spellings used by callers are aliases.
    /// </summary>
    public enum DbProviderType
    {
        SqlClient = 0,
        OleDb = 1,
        SQLite = 2,
        Oracle = 3,
        Undefined = 4,

        SqlServer = SqlClient,
        Sqlite = SQLite,
    }
}
