namespace Rallevex.Utils.Data
{
    /// <summary>
    /// Database server type. unknow must stay 0: it also means "not detected yet". Other
    /// spellings used by callers are aliases.
    /// </summary>
    public enum DbmsType
    {
        unknow = 0,
        sqlserver = 1,
        SqlServer2005 = 2,
        SqlServer2008 = 3,
        excel = 4,
        dBase = 5,
        access = 6,
        oracle = 7,

        Unknown = unknow,
        Undefined = unknow,
        UnDefine = unknow,
        SqlServer = sqlserver,
        Sql2005 = SqlServer2005,
        Excel8Linux = excel,
        DBase = dBase,
        Access = access,
    }
}
