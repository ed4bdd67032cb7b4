/*
 * Shared helpers for the XAML dialect: parsing "{Type args}" attribute markup into a
 * ValueExtension result, building and naming type elements for the writer, choosing type
 * converters, and dispatching built-in element extensions.
 */
using System;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

using Rallevex.Utils;
using ObjectManipulators = Rallevex.Utils.ObjectManipulators;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.DFXaml2
{
    internal static class Util
    {
        public static bool AsExtension(ParseContext context, string value, out object v)
        {
            // Empty text, text not wrapped in braces, and text escaped with a leading "{}" are
            // plain values, not extensions.
            if (value.Length == 0 || value[0] != '{' || value[value.Length - 1] != '}' || value.StartsWith("{}")) {
                v = null;
                return false;
            }
            value = value.Substring(1, value.Length - 2);
            // Splitting into at most two parts keeps any further spaces in the argument text, e.g.
            // "x:Type Foo" gives "x:Type" and "Foo"; a lone word such as "{Foo}" is built with its
            // parameterless constructor.
            var strSpace = value.Split(new char[] { ' ', '\t' }, 2);
            ValueExtension extension;
            if (strSpace.Length == 1)
                extension = (ValueExtension)(ObjectManipulators.InstanceCreaterFactory.Create(context.ResolveXamlType(strSpace[0])))();
            else {
                var m = ExtensionCallMessage.Parse(strSpace[1]);
                extension = (ValueExtension)m.CreateInstance(context.ResolveXamlType(strSpace[0]));
            }
            v = extension.Parse(context);
            return true;
        }

        public static XElement GetSubElementNode(XElement node)
        {
            // Only the first child element is used; any later siblings are ignored.
            if (node.HasElements)
                return node.Elements().First();
            throw new RallevexLibException("缺少'" + node.Name.LocalName + "'实例创建节点");
        }

        public static String GetTypeExtension(WriterContext mapper, Type t)
        {
            var builtinPrefix = mapper.Define(DFXamlUtil.BuiltIn);
            // Example: built-in prefix "x" and a type whose namespace has prefix "ns1" give
            // "{x:Type ns1:Foo}"; an empty prefix drops both the prefix and its colon.
            var c = builtinPrefix.Length == 0 ? ("Type ") : (builtinPrefix + ":Type ");
            var prefix = mapper.Define(t);
            if (prefix.Length != 0) {
                return "{" + c + prefix + ":" + t.Name + "}";
            }
            return "{" + c + t.Name + "}";
        }

        public static void WriteListContent(XElement node, WriterContext context, IEnumerable list)
        {
            foreach (var obj in list) {
                var listItemNode = DFXamlUtil.WriteObject(obj, context);
                node.Add(listItemNode);
            }
        }
        
        public static XElement CreateXamlNodeByType(WriterContext context, object obj, Type type)
        {
            var result = new XElement(XName.Get(type.Name, DFXamlUtil.CreateXamlNamespace(type)));
            // Registering the node lets a later reference to the same object get an ID on this
            // element.
            context.AddObject(obj, result);
            context.Define(type);

            return result;
        }

        public static bool IsPropertyElement(XElement node)
        {
            // A dot in the local name, as in "Order.Lines", marks a property element rather than
            // an object element.
            return node.Name.LocalName.Contains(".");
        }
        
        public static TypeConverter GetTypeConverter(Type type)
        {
            // DateTime uses XmlDateTimeConverter, so its text form does not depend on the current
            // culture.
            if (type == typeof(DateTime))
                return new XmlDateTimeConverter();

            return Converter.GetConverter(type);
        }

        public static bool TryParseElementExtension(object obj, XElement node, ParseContext context)
        {
            if (IsElementExtension(node, context.NamespaceCache)) {
                ParseElementExtension(obj, node, context);
                return true;
            }
            return false;
        }

        static void ParseElementExtension(object obj, XElement node, ParseContext context)
        {
            var type = context.NamespaceCache.Get(DFXamlUtil.BuiltIn).ResolveType(node.Name.LocalName);
            var extension = (IElementExtension)(ObjectManipulators.InstanceCreaterFactory.Create(type))();
            extension.OnElement(obj, node, context);
        }

        static bool IsElementExtension(XElement node, NamespaceCache cache)
        {
            // Only elements in the built-in namespace can be element extensions, and only if the
            // resolved type implements IElementExtension.
            if (node.Name.Namespace == DFXamlUtil.BuiltIn) {
                var type = cache.Get(DFXamlUtil.BuiltIn).ResolveType(node.Name.LocalName);
                return typeof(IElementExtension).IsAssignableFrom(type);
            }
            return false;
        }
    }
}
