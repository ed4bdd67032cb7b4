/*
 * Walks types as a TypeVisitor and registers RPC handlers with RpcRuntime for methods marked with
 * RpcAttribute. It enters only types carrying RpcAttribute or BusinessInterfaceAttribute, checked
 * with inherit set to false. Static methods seen as TypeType.Self get a StaticMethodRpcHandler.
 * Instance methods seen as TypeType.BLSelf on a type with BusinessInterfaceAttribute get a
 * BLMethodRpcHandler. Every handler is keyed by the type's Ert path, a slash and the method name.
 */
using System;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.BusinessInterfaces;
using System.Reflection;
using Rallevex.Utils;
using Rallevex.Utils.Reflection;


namespace Rallevex.EnterpriseServices.JsonRpc
{
	public sealed class RpcMethodScanner : TypeVisitor
	{
		public override bool StartVisitType(Type type, TypeType typeType)
		{
			return type.IsDefined(Type<RpcAttribute>.V, false) || type.IsDefined(Type<BusinessInterfaceAttribute>.V, false);
		}

		public override void VisitStaticMethod(Type type, MethodInfo method, TypeType typeType)
		{
			if (typeType == TypeType.Self && MarkedWithRpc(method))
			{
				RegisterRpcMethod(method);
			}
		}

		public override void VisitInstanceMethod(Type type, MethodInfo method, TypeType typeType)
		{
			if (typeType == TypeType.BLSelf && IsRpcEnabledBLMethod(type, method))
			{
				RegisterBLMethod(type, method);
			}
		}

      internal static void RegisterRpcMethod(MethodInfo method)
		{
			StaticMethodRpcHandler handler = new StaticMethodRpcHandler(method);
			// The path comes from the method's declaring type, not from a visited type.
			RegisterHandler(method.DeclaringType, method, handler);
		}

		private static void RegisterBLMethod(Type type, MethodInfo method)
		{
			BLMethodRpcHandler handler = new BLMethodRpcHandler(type, method);
			RegisterHandler(type, method, handler);
		}

		private static bool MarkedWithRpc(MethodInfo method)
		{
			return method.IsDefined(typeof(RpcAttribute), false);
		}

		private static bool IsBLInterface(Type type)
		{
			return type.IsDefined(typeof(BusinessInterfaceAttribute), false);
		}

		private static bool IsRpcEnabledBLMethod(Type type, MethodInfo method)
		{
			return IsBLInterface(type) && MarkedWithRpc(method);
		}

		private static void RegisterHandler(Type type, MethodInfo method, IRpcHandler handler)
		{
			string path = ErtHelper.GetErtPathForType(type);
			string methodName = method.Name;
			// For a type whose Ert path is A/B and a method named Save, the handler is registered
			// under A/B/Save.
			path += "/" + methodName;

			RpcRuntime.RegisterHandler(path, handler);
		}
	}
}
