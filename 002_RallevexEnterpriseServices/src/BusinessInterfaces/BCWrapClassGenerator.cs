/*
 * Builds, at runtime, a public sealed class that implements a business interface by forwarding
 * each interface method to a new instance of the implementation class named by its
 * BusinessInterfaceAttribute, with the registered plugins emitting code around each call. Create
 * puts the type in a shared dynamic assembly, sets up a BMGenContext, builds the constructors,
 * then one wrapper per interface method. Inside a wrapper the order is plugin init, then a try
 * block holding before-body code, the call and after-body code, then plugin catch handlers, then
 * plugin finally code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Rallevex.Utils;
using OpCodes = System.Reflection.Emit.OpCodes;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	#region TypeArrayComparer

	internal sealed class BCWrapClassGenerator
	{
		/// <summary>
		/// Puts a derived type before its base, for example ArgumentNullException, then
		/// ArgumentException, then Exception, so the narrower catch block is emitted first.
		/// Unrelated types are ordered by depth, then by name, so each keeps its own catch block.
		/// </summary>
		private sealed class ExceptionTypeComparer : IComparer<Type>
		{
			public int Compare(Type x, Type y)
			{
				PCheck.IsNotNullA(x, "x");
				PCheck.IsNotNullA(y, "y");

				if (x == y)
					return 0;
				if (y.IsSubclassOf(x))
					return 1;
				if (x.IsSubclassOf(y))
					return -1;
				// For example, ArgumentException (depth 3) against an unrelated depth-2 type gives
				// 2.CompareTo(3), which is -1, so the deeper type sorts first.
				int byDepth = Depth(y).CompareTo(Depth(x));
				// Distinct types never compare as 0, which the SortedDictionary in GenCatchBlock
				// needs so that two exception types don't collapse into one key.
				return byDepth != 0 ? byDepth : string.CompareOrdinal(x.AssemblyQualifiedName, y.AssemblyQualifiedName);
			}

			private static int Depth(Type type)
			{
				int depth = 0;
				for (; type != null; type = type.BaseType)
					depth++;
				return depth;
			}

			public static readonly ExceptionTypeComparer Default = new ExceptionTypeComparer();
		}

		/// <summary>
		/// Lets a dictionary use parameter-type arrays as keys: two arrays match only with the same
		/// length and the same types in the same order.
		/// </summary>
		private sealed class TypeArrayComparer : IEqualityComparer<Type[]>
		{
			private static int Compare(Type[] x, Type[] y)
			{
				PCheck.IsNotNullA(x, "x");
				PCheck.IsNotNullA(y, "y");
				if (x.Length != y.Length)
					return 1;
				for (var i = 0; i < x.Length; i++)
					if (x[i] != y[i])
						return 1;
				return 0;
			}

			public bool Equals(Type[] x, Type[] y)
			{
				PCheck.IsNotNullA(x, "x");
				PCheck.IsNotNullA(y, "y");
				return Compare(x, y) == 0;
			}

			/// <summary>
			/// Sums the element hashes, so reordered arrays share a hash and Equals tells them
			/// apart; an empty array hashes to 0.
			/// </summary>
			public int GetHashCode(Type[] obj)
			{
				PCheck.IsNotNullA(obj, "obj");
				var result = 0;
				foreach (var type in obj)
					result += type.GetHashCode();
				return result;
			}

			public static readonly TypeArrayComparer Default = new TypeArrayComparer();
		}

		#endregion

		/// <summary>
		/// Shared by every generator; BIFactory.Init sets it, its reset nulls it, and the
		/// constructor refuses to run while it is null.
		/// </summary>
		internal static IBIPlugin[] Plugins;

		public BCWrapClassGenerator(Type biType, BCWrapClassType wrapType)
		{
			PCheck.IsNotNullA(biType, "biType");
			PCheck.Assert(biType.IsPublic, "业务逻辑接口'{0}'的可见性是internal，请修改为public", biType.Name);
			PCheck.IsNotNull(Plugins, "必须调用BIFactory.Init()对BusinessInterface进行初始化。");
			mBIType = biType;
			mWrapType = wrapType;
		}

		public Type Create()
		{
			var asm = DynamicAssemblyManager.GetOrCreate("Rallevex.Dyna.BL",
				asm2 => asm2.SetCustomAttribute(CreateDebuggableAttr()));
			// The static counter is incremented atomically, so generating the same interface again
			// gives a new name, e.g. __DynaGen__1 and then __DynaGen__2 after the interface's full
			// name.
			var newClassName = string.Format("{0}__DynaGen__{1}", mBIType.FullName,
				Interlocked.Increment(ref mBCWrapClassSuffix));
			var newBCBuilder = asm.DefineType(newClassName,
				TypeAttributes.Sealed | TypeAttributes.Public | TypeAttributes.BeforeFieldInit, BaseType);
			mContext = new BMGenContext(mBIType, mWrapType, newBCBuilder);
			newBCBuilder.AddInterfaceImplementation(mBIType);
			CreateConstructors(newBCBuilder);
			foreach (var biMethod in GetMethods(mBIType))
			{
				// Pairs each interface method with the public implementation method of the same
				// name and parameter types; the wrapper takes that implementation method's
				// signature.
				mContext.SetMethodInfo(GetImplMethod(biMethod), biMethod);
				CreateMethod(newBCBuilder, mContext, DisableAllPluginsAttribute.IsDefined(biMethod));
			}

			var result = newBCBuilder.CreateType();
			return result;
		}

		private Type BaseType
		{
			get
			{
				switch (mWrapType)
				{
					case BCWrapClassType.TopMost:
					case BCWrapClassType.Inner:
						return typeof(object);
					default:
						PCheck.UnknownEnumValue(mWrapType);
						throw new ApplicationException("Internal Error: d4b5bf9c-a707-43b8-9e25-204bc6e81630");
				}
			}
		}

		private static CustomAttributeBuilder CreateDebuggableAttr()
		{
			var debugAttrCtor = typeof(DebuggableAttribute).GetConstructor(new[] { typeof(DebuggableAttribute.DebuggingModes) });
			var dymAttrBuilder = new CustomAttributeBuilder(debugAttrCtor,
				 new object[] { DebuggableAttribute.DebuggingModes.IgnoreSymbolStoreSequencePoints });
			return dymAttrBuilder;
		}

		/// <summary>
		/// On an interface, GetMethods returns only the methods it declares, so the methods of each
		/// inherited interface (GetInterfaces lists them transitively) are appended.
		/// </summary>
		private static IEnumerable<MethodInfo> GetMethods(Type interfaceType)
		{
			PCheck.IsNotNullA(interfaceType, "interfaceType");
			PCheck.IsTrue(interfaceType.IsInterface);
			IEnumerable<MethodInfo> result = interfaceType.GetMethods();
			var inheritedInterfaceTypes = interfaceType.GetInterfaces();
			foreach (var inheritedInterfaceType in inheritedInterfaceTypes)
				result = result.Concat(inheritedInterfaceType.GetMethods());
			return result;
		}

		private Type ImplClass
		{
			get { return mContext.BCType; }
		}

		private LocalBuilder ProxyVar
		{
			get { return mContext.ProxyVar; }
		}

		/// <summary>
		/// 对BusinessInterface定义的每个方法创建相应的方法
		/// </summary>
		/// <param name="wrapClass"></param>
		/// <param name="context"></param>
		/// <param name="disablePlugins"></param>
		private void CreateMethod(TypeBuilder wrapClass, BMGenContext context, bool disablePlugins)
		{
			PCheck.IsNotNullA(wrapClass, "wrapClass");
			PCheck.IsNotNullA(context, "mContext");
			context.ReturnVar = null;
			context.ClearMethodStates();
			//定义和BusinessInterface中方法同名同参数的方法
			var newMethod = context.BCMethod;
			var pinfos = newMethod.GetParameters();
			var methodBuilder = wrapClass.DefineMethod(newMethod.Name,
				MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.Public |
				MethodAttributes.HideBySig, newMethod.ReturnType, GetParameterTypes(pinfos));
			var ilgen = methodBuilder.GetILGenerator();
			// With plugins off, the new instance stays on the stack as the receiver and the call's
			// result, if any, is returned directly.
			if (disablePlugins)
			{
				//调用对应方法的实现
				ilgen.Emit(OpCodes.Newobj, ImplClass.GetConstructor(Type.EmptyTypes));
				FillProxyParamtersAndCall(ilgen, newMethod);
				ilgen.Emit(OpCodes.Ret);
				return;
			}

			context.ProxyVar = ilgen.DeclareLocal(context.BCType);
			ilgen.Emit(OpCodes.Newobj, ImplClass.GetConstructor(Type.EmptyTypes));
			ilgen.Emit(OpCodes.Stloc, ProxyVar);
			// The result goes into a local because the stack must be empty when control leaves the
			// try block; it is loaded again after EndExceptionBlock.
			if (HasReturnValue(newMethod))
				context.ReturnVar = ilgen.DeclareLocal(newMethod.ReturnType);
			foreach (var plugin in Plugins)
				plugin.EmitInit(ilgen, context);
			ilgen.BeginExceptionBlock();
			foreach (var plugin in Plugins)
				plugin.EmitBeforeBody(ilgen, context);
			//调用对应方法的实现
			GenCallProxy(ilgen, newMethod);
			if (HasReturnValue(newMethod))
				ilgen.Emit(OpCodes.Stloc, context.ReturnVar);
			// After-body and finally code run in reverse order, so the first registered plugin
			// wraps the others from outside.
			foreach (var plugin in Reserve(Plugins))
				plugin.EmitAfterBody(ilgen, context);
			GenCatchBlock(ilgen, context);
			ilgen.BeginFinallyBlock();
			foreach (var plugin in Reserve(Plugins))
				plugin.EmitFinally(ilgen, context);
			ilgen.EndExceptionBlock();
			if (HasReturnValue(newMethod))
				ilgen.Emit(OpCodes.Ldloc, context.ReturnVar);
			ilgen.Emit(OpCodes.Ret);
		}

		private static IEnumerable<IBIPlugin> Reserve(IList<IBIPlugin> list)
		{
			return list.Reverse();
		}

		private static bool HasReturnValue(MethodInfo method)
		{
			PCheck.IsNotNullA(method, "method");
			return method.ReturnType != typeof(void);
		}

		/// <summary>
		/// Places each type by Position, so (int a, string b) gives [int, string] whatever the
		/// enumeration order.
		/// </summary>
		private static Type[] GetParameterTypes(ICollection<ParameterInfo> parameterInfo)
		{
			PCheck.IsNotNullA(parameterInfo, "parameterInfo");
			var result = new Type[parameterInfo.Count];
			foreach (var pinfo in parameterInfo)
				result[pinfo.Position] = pinfo.ParameterType;
			return result;
		}

		/// <summary>
		/// Groups plugins by the constructor signatures they request, so two plugins asking for
		/// (string) share one constructor and emit in plugin order; each such constructor first
		/// calls the default one, so the default plugin setup runs too.
		/// </summary>
		private void CreateConstructors(TypeBuilder wrapClass)
		{
			PCheck.IsNotNullA(wrapClass, "wrapClass");
			var ctorMap = new Dictionary<Type[], List<IBIPlugin>>(TypeArrayComparer.Default);
			foreach (var plugin in Plugins)
			{
				foreach (var ctorTypes in plugin.GetConstructors(mContext))
				{
					if (!ctorMap.ContainsKey(ctorTypes))
						ctorMap.Add(ctorTypes, new List<IBIPlugin>());
					ctorMap[ctorTypes].Add(plugin);
				}
			}
			var baseCtr = CreateDefaultConstructor(wrapClass);
			foreach (var ctorTypes in ctorMap.Keys)
			{
				mContext.ClearMethodStates();
				var ctorBuilder = wrapClass.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ctorTypes);
				var ilgen = ctorBuilder.GetILGenerator();
				ilgen.Emit(OpCodes.Ldarg_0);
				ilgen.Emit(OpCodes.Call, baseCtr);
				foreach (var plugin in ctorMap[ctorTypes])
					plugin.EmitConstructor(ilgen, mContext, ctorTypes);
				ilgen.Emit(OpCodes.Ret);
			}
		}

		/// <summary>
		/// Calls the base parameterless constructor, then lets every plugin emit its default setup;
		/// the other constructors call this one.
		/// </summary>
		private ConstructorInfo CreateDefaultConstructor(TypeBuilder wrapClass)
		{
			PCheck.IsNotNullA(wrapClass, "wrapClass");
			mContext.ClearMethodStates();
			var ctorBuilder = wrapClass.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, null);
			var ilgen = ctorBuilder.GetILGenerator();
			ilgen.Emit(OpCodes.Ldarg_0);
			var baseConstructor = wrapClass.BaseType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
			ilgen.Emit(OpCodes.Call, baseConstructor);
			foreach (var plugin in Plugins)
				plugin.EmitDefaultConstructor(ilgen, mContext);
			ilgen.Emit(OpCodes.Ret);
			return ctorBuilder;
		}

		private static void FillProxyParamtersAndCall(ILGenerator ilgen, MethodInfo method)
		{
			foreach (var pi in method.GetParameters())
				Rallevex.Utils.EmitUtil.LoadArg(ilgen, pi.Position + 1);
			ilgen.Emit(OpCodes.Call, method);
		}

		private void GenCallProxy(ILGenerator ilgen, MethodInfo method)
		{
			PCheck.IsNotNullA(ilgen, "ilgen");
			PCheck.IsNotNullA(method, "method");
			ilgen.Emit(OpCodes.Ldloc, ProxyVar);
			FillProxyParamtersAndCall(ilgen, method);
		}

		private static void GenCatchBlock(ILGenerator ilgen, BMGenContext mContext)
		{
			PCheck.IsNotNullA(ilgen, "ilgen");
			PCheck.IsNotNullA(mContext, "mContext");
			// Orders derived exception types before their bases, e.g. ArgumentException before
			// Exception, since a base catch placed first would also take the derived exceptions.
			var exMap = new SortedDictionary<Type, List<IBIPlugin>>(ExceptionTypeComparer.Default);
			foreach (var plugin in Plugins)
			{
				foreach (var exType in plugin.GetExceptionHandlers(mContext))
				{
					if (!exMap.ContainsKey(exType))
						exMap.Add(exType, new List<IBIPlugin>());
					exMap[exType].Add(plugin);
				}
			}

			foreach (var kv in exMap)
			{
				ilgen.BeginCatchBlock(kv.Key);
				// Each plugin starts with two copies of the exception on the stack; one that
				// returns true has used the top copy, which Dup replaces, so the two Pops leave
				// the stack empty before Rethrow.
				ilgen.Emit(OpCodes.Dup);
				foreach (var plugin in kv.Value)
				{
					ilgen.BeginScope();
					if (plugin.EmitExceptionHandler(ilgen, mContext, kv.Key))
						ilgen.Emit(OpCodes.Dup);
					ilgen.EndScope();
				}
				ilgen.Emit(OpCodes.Pop);
				ilgen.Emit(OpCodes.Pop);
				// Every catch rethrows the original exception, so plugins can act on it but not
				// end it.
				ilgen.Emit(OpCodes.Rethrow);
			}
		}

		private MethodInfo GetImplMethod(MethodBase method)
		{
			PCheck.IsNotNullA(method, "method");
			return ImplClass.GetMethod(method.Name, GetParameterTypes(method.GetParameters()), null);
		}

		#region Fields

		private BMGenContext mContext;
		private readonly Type mBIType;
		private readonly BCWrapClassType mWrapType;
		private static int mBCWrapClassSuffix;

		#endregion
	}
}
