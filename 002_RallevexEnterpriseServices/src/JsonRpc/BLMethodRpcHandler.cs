/*
 * Serves an RPC call by invoking a reflected method on a business-interface object. BIFactory
 * creates that object from the stored type each time the base class asks for an instance.
 */
using System;
using System.Reflection;
using Rallevex.EnterpriseServices.BusinessInterfaces;

namespace Rallevex.EnterpriseServices.JsonRpc {
    sealed class BLMethodRpcHandler : ReflectionMethodRpcHandlerBase {
        private readonly Type mBiType;

        public BLMethodRpcHandler(Type biType, MethodInfo method)
            : base(method) {
            this.mBiType = biType;
        }

        protected override object CreateInstance() {
            return BIFactory.Create(this.mBiType);
        }
    }
}
