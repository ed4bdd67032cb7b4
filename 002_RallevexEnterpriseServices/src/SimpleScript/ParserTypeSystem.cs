using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Type names seen by one parse: the script types, then .NET types of the imported namespaces,
    /// searched in the core library, this assembly and the reference libraries. A .NET type is
    /// described by TypeDef.Create and registered with TypeSystem, so its objects are known when
    /// the script runs.
    /// </summary>
    internal sealed class ParserTypeSystem
    {
        private readonly string[] mRefLibs;
        private readonly List<string> mImports = new List<string>();

        public ParserTypeSystem(string[] refLibs)
        {
            mRefLibs = refLibs;
        }

        public void Import(string ns)
        {
            mImports.Add(ns);
        }

        public bool Resolve(string name, out TypeDef result)
        {
            if (TypeSystem.ResolveType(name, out result))
            {
                return true;
            }

            foreach (string ns in mImports)
            {
                Type type = FindType(ns + "." + name);
                if (type != null)
                {
                    result = Register(type);
                    return true;
                }
            }

            result = null;
            return false;
        }

        private Type FindType(string fullname)
        {
            Type result = Type.GetType(fullname);
            if (result != null)
            {
                return result;
            }
            foreach (string lib in mRefLibs)
            {
                // A short name such as "System.Xml" is loaded by its partial name.
                Assembly assembly = Assembly.LoadWithPartialName(lib);
                result = assembly == null ? null : assembly.GetType(fullname);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        private static TypeDef Register(Type type)
        {
            TypeDef result;
            if (TypeSystem.ResolveType(type.FullName, out result))
            {
                return result;
            }
            result = TypeDef.Create(type);
            TypeSystem.Add(type.FullName, result, type);
            return result;
        }

        /// <summary>
        /// The script type of a value met at run time; a .NET object of a type not imported is
        /// described and registered on first use.
        /// </summary>
        public static TypeDef ResolveType(object obj)
        {
            TypeDef result;
            if (TypeSystem.ResolveType(obj, out result))
            {
                return result;
            }
            return Register(obj.GetType());
        }
    }
}
