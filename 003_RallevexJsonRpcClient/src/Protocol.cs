namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// Wire protocol of the server. Zero is the one the server in this repo speaks; One is an older
    /// server's (bools as 1/0, datetimes as seconds since 2016, lower-case sbin method names).
    /// </summary>
    public enum Protocol
    {
        Zero = 0,
        One = 1
    }
}
