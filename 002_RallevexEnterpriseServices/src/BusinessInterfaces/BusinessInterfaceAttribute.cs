/*
 * Names the implementation class of a business interface, either as a type or as a name that
 * Type.GetType resolves when the attribute is constructed; a name that cannot be loaded fails the
 * not-null check instead of leaving null.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	[AttributeUsage(AttributeTargets.Interface, Inherited = false)]
	public sealed class BusinessInterfaceAttribute : Attribute
	{
		public BusinessInterfaceAttribute(Type biImplType)
		{
			PCheck.IsNotNullA(biImplType, "biImplType");
			mBIImplClass = biImplType;
		}

		public BusinessInterfaceAttribute(string biImplTypeName)
			: this(GetBIImplType(biImplTypeName))
		{
		}

		private static Type GetBIImplType(string typeName)
		{
			PCheck.IsNotNullA(typeName, "typeName");
			var result = Type.GetType(typeName, false);
			PCheck.IsNotNull(result, "无法Load‘{0}’", typeName);
			return result;
		}

		public Type BIImplClass
		{
			get { return mBIImplClass; }
		}

		private readonly Type mBIImplClass;
	}
}
