/*
 * Clears per-call context at the start of each topmost business method wrapper. Only EmitInit
 * emits anything: for topmost wrappers it adds a call to the static BIFactory.ResetContext, found
 * whether it is public or not. Inner wrappers get nothing, so a nested call keeps the context set
 * by the outer one. The other hooks emit nothing and list no constructors or exception types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using EmitUtil=Rallevex.Utils.EmitUtil;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	/// <summary>
	/// Wipe the callcontext when call commmon type business interface.
	/// </summary>
	public sealed class WipeCallContextPlugin : IBIPlugin
	{
		#region IBIPlugin Members

		public void EmitBeforeBody(ILGenerator ilgen, BMGenContext context)
		{}

		public void EmitAfterBody(ILGenerator ilgen, BMGenContext context)
		{ }

		public void EmitConstructor(ILGenerator ilgen, BMGenContext context, Type[] conSign)
		{ }

		public void EmitDefaultConstructor(ILGenerator ilgen, BMGenContext context)
		{ }

		public bool EmitExceptionHandler(ILGenerator ilgen, BMGenContext context, Type type)
		{
			return false;
		}

		public void EmitFinally(ILGenerator ilgen, BMGenContext context)
		{ }

		public void EmitInit(ILGenerator ilgen, BMGenContext context)
		{
			if (context.WrapType == BCWrapClassType.TopMost)
			{
				// NonPublic is included so the lookup also finds ResetContext when it is not
				// public.
				MethodInfo m = typeof(BIFactory).GetMethod("ResetContext", BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic);
				ilgen.Emit(OpCodes.Call, m);
			}
		}

		public IEnumerable<Type[]> GetConstructors(BMGenContext context)
		{
			return EnumerableUtil.Null<Type[]>();
		}

		public IEnumerable<Type> GetExceptionHandlers(BMGenContext context)
		{
			return EnumerableUtil.Null<Type>();
		}

		#endregion
	}
}
