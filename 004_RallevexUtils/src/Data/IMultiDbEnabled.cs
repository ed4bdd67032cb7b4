namespace Rallevex.Utils.Data
{
    /// <summary>
    /// Something bound to one provider and database server type.
    /// </summary>
    public interface IMultiDbEnabled
    {
        DbProviderType DbProvider { get; }

        DbmsType DBMS { get; }
    }
}
