/*
 * Resolves type names for a namespace of the form clr-namespace:X;assembly=Y. It joins the CLR
 * namespace, the type name and the mapped assembly into an assembly-qualified name and loads that
 * with Type.GetType. Results are cached per mapper by full name. A malformed namespace or a type
 * that cannot be loaded raises RallevexLibException.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	sealed class CustomNamespaceMapper : NamespaceMapper
	{
		private readonly string mClrNamespace;
		private readonly string mAssemblyName;
		private readonly Dictionary<string, Type> mTypeNameCache = new Dictionary<string, Type> ();
		
		private CustomNamespaceMapper(string clrNamespace, string assemblyName)
		{
			mClrNamespace = clrNamespace;
			mAssemblyName = assemblyName;
		}

		public static NamespaceMapper Parse(System.Xml.Linq.XNamespace s)
		{
			// For example, clr-namespace:A.B;assembly=C splits into exactly two parts; nothing is
			// trimmed, so a space after the semicolon fails the assembly prefix check.
			string[] buff = s.NamespaceName.Split(';');
			if (buff.Length != 2)
				throw new RallevexLibException("DFXaml namespace `" + s + "' 格式不正确");
			string clrNamespace = ParseNamespace(buff[0]);
			string assemblyName = ParseAssembly(buff[1]);
			return new CustomNamespaceMapper(clrNamespace, DFXamlUtil.MapAssembly(assemblyName)); 
		}

		private static string ParseAssembly(string s)
		{
			return doParse(s, "assembly=");
		}

		private static string ParseNamespace(string s)
		{
			return doParse(s, "clr-namespace:");
		}

		static string doParse(string s, string prefix)
		{
			if (!s.StartsWith(prefix))
				throw new RallevexLibException("DFXaml namespace `" + s + "' 格式不正确");
			return s.Substring(prefix.Length);
		}

		public override Type ResolveType (string name)
		{
			// For example, the name Foo under namespace A.B gives "A.B.Foo," followed by the
			// mapped assembly name.
			string fullname = mClrNamespace + "." + name + "," + mAssemblyName;
			return mTypeNameCache.GetOrAdd(fullname, doResolveType);
		}
		
		private Type doResolveType(string fullname)
		{
			Type ret = Type.GetType(fullname);
			if (ret == null)
			{
				throw new RallevexLibException("无法Load `" + fullname + "'");
			}
			return ret;
		}
	}
}
