/*
 * String constants naming entry kinds, compared as plain strings; for example, RpcObject is
 * "rpcobj".
 */
namespace Rallevex.EnterpriseServices.Ert {
    public static class EntryType {
        public const string Untyped = "untyped";
        public const string Bo = "bo";
        public const string Rpc = "rpc";
        public const string RpcObject = "rpcobj";
        public const string StoredReport = "storedreport";
    }
}
