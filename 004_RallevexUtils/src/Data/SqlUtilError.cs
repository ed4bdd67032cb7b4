namespace Rallevex.Utils.Data
{
    /// <summary>
    /// Database error kinds that SqlUtilException reports. Other spellings used by callers are
    /// aliases.
    /// </summary>
    public enum SqlUtilError
    {
        unknow = 0,
        duplicateKey = 1,
        dbnotexist = 2,

        UniqueKeyViolation = duplicateKey,
        UniqueViolation = duplicateKey,
    }
}
