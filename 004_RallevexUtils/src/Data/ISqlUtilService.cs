namespace Rallevex.Utils.Data
{
    /// <summary>
    /// Provider-specific parts of BaseSqlUtil: parameter types, the command time-out setting and
    /// exception wrapping.
    /// </summary>
    public interface ISqlUtilService<TDbType, TParameter, TException>
    {
        TDbType ToDbType(object value);

        string TimeoutConfigName { get; }

        void SetParameterDbType(TParameter parameter, TDbType dbType);

        SqlUtilException WrapException(TException e);
    }
}
