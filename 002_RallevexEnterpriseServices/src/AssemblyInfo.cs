using Rallevex.EnterpriseServices.Ert;

// The 003 client calls /sbin/ObjectMeta/Get and reads the types /sbin/RpcObjectMeta and
// /sbin/RpcPropertyMeta, so the JsonRpc namespace sits under /sbin in the ERT.
[assembly: ErtAbbr("sbin", "Rallevex.EnterpriseServices.JsonRpc")]

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Rallevex.Tests")]
// The server (server/) builds its IRpcRequest/IRpcRespose from BatchRpcHandler's nested classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Rallevex.Server")]
