/*
 * Adapts a reflected method to IRpcHandler. The constructor reads the method's parameter types,
 * return type and RpcAttribute flags. ProcessRequest invokes the method with the request arguments
 * and wraps the return value in a Response carrying the request ID. The invocation target comes
 * from CreateInstance, which is null by default for static methods. Subclasses such as
 * BLMethodRpcHandler override it to supply an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc {
    abstract class ReflectionMethodRpcHandlerBase : IRpcHandler {
        private readonly MethodInfo mMethod;
        private readonly IEnumerable<IRpcType> mArgumentTypes;
        private readonly RpcFlags mFlags;
        private IEnumerable<IMetadata> mMeta;
        private readonly IRpcType mReturnType;

        protected ReflectionMethodRpcHandlerBase(MethodInfo method) {
            this.mMethod = method;
            // Select is deferred, so RpcType.Parse runs again each time ArgumentTypes is
            // enumerated.
            this.mArgumentTypes = ScanArgumentTypes(method).Select(RpcType.Parse);
            this.mFlags = GetFlags(method);
            this.mReturnType = RpcType.Parse(method.ReturnType);
        }

        public void ProcessRequest(RpcContext context) {
            // The argument array is passed as given, so its count and types must match the
            // method's parameters. Exceptions thrown by the method arrive wrapped in
            // TargetInvocationException.
            var ret = this.mMethod.Invoke(this.CreateInstance(), context.Request.Args);
            context.Response = new Response(context.Request.ID, ret, null);
        }

        protected virtual object CreateInstance() {
            return null;
        }

        public IEnumerable<IRpcType> ArgumentTypes {
            get {
                return this.mArgumentTypes;
            }
        }

        public IRpcType ReturnType {
            get {
                return this.mReturnType;
            }
        }

        public RpcFlags Flags {
            get {
                return this.mFlags;
            }
        }

        public IEnumerable<IMetadata> Meta {
            get {
                // The metadata is computed on first access and the stored result is reused after
                // that.
                return LazyInitializer.EnsureInitialized(ref this.mMeta, this.ScanMeta);
            }
        }

        private IEnumerable<IMetadata> ScanMeta() {
            return MetadataAttributeBase.ResolveMetadatas(mMethod);
        }

        static IEnumerable<Type> ScanArgumentTypes(MethodInfo method) {
            var args = method.GetParameters();
            var argTypes = args.Select(x => x.ParameterType).ToArray();
            // A method with no parameters yields Enumerable.Empty rather than a zero-length array.
            return argTypes.Length == 0 ? Enumerable.Empty<Type>() : argTypes;
        }

        private static RpcFlags GetFlags(MethodInfo method) {
            var attr = Rallevex.Utils.ReflectionUtil.EGetAttribute<RpcAttribute>(method);
            // A method without RpcAttribute gets the Default flags.
            if (attr == null) return RpcFlags.Default;
            else return attr.Flags;
        }

        internal MethodInfo Method { get { return mMethod; } }
    }
}
