/*
 * Holds what the generator and the plugins share while one wrapper type is emitted: the interface,
 * its implementation class (resolved and checked from BusinessInterfaceAttribute), the
 * TypeBuilder, the current interface and implementation methods, the proxy and return locals, and
 * two state dictionaries. CustomStates lives as long as the context, while the generator clears
 * MethodStates before each constructor and method.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	public sealed class BMGenContext
	{
		public BMGenContext(Type biType, BCWrapClassType wrapType, TypeBuilder newWrapBCClass)
		{
			PCheck.IsNotNullA(biType, "biType");
			PCheck.IsNotNullA(newWrapBCClass, "newWrapBCClass");
			// ReSharper disable DoNotCallOverridableMethodsInConstructor
			BIType = biType;
			// GetBIImplClass reads the BIType field, so BIType must be set first.
			BCType = GetBIImplClass(biType, wrapType);
			// ReSharper restore DoNotCallOverridableMethodsInConstructor
			WrapType = wrapType;
			NewWrapBCClass = newWrapBCClass;
		}

		public readonly BCWrapClassType WrapType;
		public readonly Type BIType;
		public readonly Type BCType;
		public readonly TypeBuilder NewWrapBCClass;

		public MethodInfo BIMethod { get { return mBIMethod; } }
		public MethodInfo BCMethod { get { return mBCMethod; } }
		private MethodInfo mBIMethod;
		private MethodInfo mBCMethod;

		public LocalBuilder ProxyVar { get { return mProxyVar; } set { mProxyVar = value; } }
		/// <summary>
		/// Null for void methods, since the generator resets it at the start of each method.
		/// </summary>
		public LocalBuilder ReturnVar { get { return mReturnVar; } internal set { mReturnVar = value; } }
		private LocalBuilder mProxyVar;
		private LocalBuilder mReturnVar;

		public Dictionary<string, object> CustomStates
		{
			get
			{
				if (mCustomStates == null)
				{
					mCustomStates = new Dictionary<string, object>();
				}
				return mCustomStates;
			}
		}

		public Dictionary<string, object> MethodStates
		{
			get
			{
				if (mMethodStates == null)
				{
					mMethodStates = new Dictionary<string, object>();
				}
				return mMethodStates;
			}
		}

		private Dictionary<string, object> mCustomStates;
		private Dictionary<string, object> mMethodStates;

		internal void ClearMethodStates()
		{
			if (mMethodStates != null)
				mMethodStates.Clear();
		}

		/// <summary>
		/// BIMethod is looked up again on the declaring interface by name and exact parameter
		/// types; for an inherited method, that is the parent interface.
		/// </summary>
		internal void SetMethodInfo(MethodInfo newMethodInfo, MethodInfo biMethod)
		{
			mBCMethod = newMethodInfo;
			var pis = biMethod.GetParameters();
			var types = new Type[pis.Length];
			for (var i = 0; i < pis.Length; i++)
				types[i] = pis[i].ParameterType;
			mBIMethod = biMethod.DeclaringType.GetMethod(biMethod.Name, types);
		}

		private Type GetBIImplClass(Type biType, BCWrapClassType wrapType)
		{
			PCheck.IsNotNullA(biType, "biType");
			var attribute = biType.GetAttribute<BusinessInterfaceAttribute>();
			PCheck.IsNotNull(attribute, "BusinessInterface '{0}' 必须定义BusinessClassAttribute以确定业务逻辑实现类", biType.Name);
			// The implementation class must implement the interface and be public.
			PCheck.Assert(BIType.IsAssignableFrom(attribute.BIImplClass), "业务逻辑实现类'{0}'没有实现业务逻辑接口'{1}'，请检查'{1}'上定义的BusinessClassAttribute", attribute.BIImplClass.Name, BIType.Name);
			var result = attribute.BIImplClass;
			PCheck.IsTrue(result.IsPublic, "业务逻辑接口'{0}'的实现类'{1}'的可见性是internal，请修改为public", biType.Name, result.Name);
			// Inner wrappers also require the implementation to implement IDmoContext, as
			// BusinessClass does.
			if (wrapType == BCWrapClassType.Inner)
			{
				PCheck.Assert(typeof(IDmoContext).IsAssignableFrom(result),
								"业务逻辑接口'{0}'的实现类'{1}'必须实现IDmoSession接口，或者从BusinessClass派生", BIType.Name, attribute.BIImplClass.Name);
			}

			return result;
		}
	}
}
