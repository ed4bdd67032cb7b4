/*
 * Builds request URLs and internal system method paths for the JSON-RPC client. Under
 * Protocol.Zero, the subsystem named by the first segment of a method path decides both the REST
 * endpoint URL and the prefix of the system paths. For every other protocol, URLs pass through
 * unchanged and the fixed system paths are used.
 */
namespace Rallevex.JsonRpc.Client {
    using System.Text;

    static class ErtPath {
        public const string GET_METHODSIGNATURE_METHOD_PRO0 = @"/sbin/GetMethodSignature";
        public const string GET_METHODSIGNATURE_METHOD = @"/sbin/getMethodSignature";

        public const string GET_RPCOBJECT_META_PRO0 = @"/sbin/ObjectMeta/Get";
        public const string GET_RPCOBJECT_META = @"/sbin/getRpcObjectMeta";

        private static string PrefixWithSubSystem(string subSystem, string path) {
            // Requires a bare subsystem name and a path that starts with '/', so the join has
            // single slashes: Sales with /sbin/ObjectMeta/Get gives /Sales/sbin/ObjectMeta/Get.
            PCheck.Assert(subSystem.Length != 0 && subSystem[0] != '/' && subSystem[subSystem.Length - 1] != '/', subSystem);
            RCheck.True(path.Length != 0 && path[0] == '/', "9E171C0F-DD34-41A2-BEED-CA28974D7BD2");

            return '/' + subSystem + path;
        }

        private static string GetSubSystemFromPath(string methodPath) {
            // Takes the text between the first and second '/'. For /Sales/Order/Save, i is 0, j is
            // 6 and the result is Sales. A path with fewer than two slashes fails the checks.
            var i = methodPath.IndexOf('/');
            RCheck.True(i != -1, "333A2D3A-77F8-46F1-9AB2-A641A5E99864");
            var j = methodPath.IndexOf('/', i + 1);
            RCheck.True(j != -1, "48D575FA-78F7-4572-A5F3-6E92556A0B36");
            return methodPath.Substring(i + 1, j - i - 1);
        }
        
        /// <summary>规范化一个路径，用于生成请求URI时使用</summary>
        /// <param name="basePath">一个基础的路径，以 / 开始，包含子系统供使用</param>
        /// <param name="refPath">方法名等，必须以 / 开始，第一段可以做为子系统名称</param>
        public static string NormalizePath(Protocol protocol, string basePath, string refPath) {
            if (protocol != Protocol.Zero) {
                return basePath;
            }

            var subSystem = GetSubSystemFromPath(refPath);
            return PrefixWithSubSystem(subSystem, basePath);
        }

        /// <summary>规范化得到一个符合url规则的path名称值</summary>
        /// <param name="url">客户端提供的url</param>
        /// <param name="method">请求的RPC方法名称，以/开始，第一个路径名表示子系统</param>
        public static string NormalizeRestUrl(Protocol protocol, string url, string method) {
            if (protocol != Protocol.Zero) {
                return url;
            }

            var strBuild = new StringBuilder(url);
            // The url must be non-empty, since its last character is read.
            if (url[url.Length - 1] != '/') {
                strBuild.Append('/');
            }

            var subSystem = GetSubSystemFromPath(method);
            // MainSystem maps to the root Rest.aspx. For example, base svc with method
            // /Sales/Order/Save becomes svc/O/Sales/Rest.aspx, while /MainSystem/x becomes
            // svc/Rest.aspx.
            if (subSystem != "MainSystem") {
                strBuild.Append("O/");
                strBuild.Append(subSystem);
                strBuild.Append('/');
            }

            strBuild.Append("Rest.aspx");
            return strBuild.ToString();
        }

        public static string GetGetMethodSignaturePath(Protocol protocol, string method) {
            if(protocol == Protocol.Zero) {
                return NormalizePath(protocol, GET_METHODSIGNATURE_METHOD_PRO0, method);
            }
            return GET_METHODSIGNATURE_METHOD;
        }

        public static string GetGetRpcObjectMetaPath(Protocol protocol, string path) {
            if(protocol == Protocol.Zero) {
                return NormalizePath(protocol, GET_RPCOBJECT_META_PRO0, path);
            }
            return GET_RPCOBJECT_META;
        }
    }
}
