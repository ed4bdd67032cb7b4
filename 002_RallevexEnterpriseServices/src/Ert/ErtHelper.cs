/*
 * Builds the ERT path under which a type is registered. An ErtPathAttribute on the type gives the
 * path directly, with leading slashes removed. Otherwise the path is assembled from three parts:
 * the abbreviation declared by an ErtAbbrAttribute on the assembly, the part of the namespace
 * after that prefix with dots turned into slashes, and the type name.
 */
using System;
using System.Reflection;
using System.Linq;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Ert
{
    static class ErtHelper
    {
        public const String ERT_APP = "ert_app";

        /// <summary>
        /// 根据类型获取 ERT 路径
        /// </summary>
        public static String GetErtPathForType(Type type)
        {
            ErtPathBuilder result = new ErtPathBuilder(depTree: true);

            ErtPathAttribute attr = type.EGetAttribute<ErtPathAttribute>();
            if (attr != null) {
                result.Append(attr.Path.TrimStart('/'));
            }
            else {
                AppendByTypename(type, result);
            }

            return result.ToString();
        }

        private static void AppendByTypename(Type type, ErtPathBuilder result)
        {
            string abbr, clrNamespace;
            FindNamespaceAbbr(type, out abbr, out clrNamespace);

            // 剩余的命名空间部分
            string rest = type.Namespace.Substring(clrNamespace.Length).Replace('.', '/');
            rest = rest.TrimStart('/');
            result.Appends(abbr, rest, type.Name);
        }

        private static void FindNamespaceAbbr(Type type, out String abbr, out String clrNamespace)
        {
            ErtAbbrAttribute attr = FindNamespaceAbbr(type);
            if (attr != null) {
                abbr = attr.AbbrName;
                clrNamespace = attr.ClrNameSpace;
            }
            else {
                // With no matching attribute both are empty, so the whole namespace becomes the
                // rest and no abbreviation is added.
                clrNamespace = abbr = string.Empty;
            }
        }

        private static ErtAbbrAttribute FindNamespaceAbbr(Type type)
        {
            // Sorted longest prefix first, so for a type in Foo.Bar.Baz the pair for "Foo.Bar" is
            // chosen over the one for "Foo".
            var attrs = type.Assembly.EGetAttributes<ErtAbbrAttribute>().OrderByDescending(x => x.ClrNameSpace.Length);
            String ns = type.Namespace;

            /*
             * 从最长的命名空间开始比较
             * 只要与类型的命名空间匹配即停止
             */
            return attrs.FirstOrDefault(x => ns.StartsWith(x.ClrNameSpace, StringComparison.Ordinal));
        }
    }
}
