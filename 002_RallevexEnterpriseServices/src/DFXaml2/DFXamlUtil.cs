using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Writes an object graph as DFXaml text and reads it back.
	/// </summary>
	public static class DFXamlUtil
	{
		public static readonly XNamespace BuiltIn = "urn:Rallevex:DFXaml";

		static readonly ConcurrentDictionary<Type, IXamlObjectWriter> mWriters = new ConcurrentDictionary<Type, IXamlObjectWriter>();
		static readonly ConcurrentDictionary<Type, IObjectLoader> mLoaders = new ConcurrentDictionary<Type, IObjectLoader>();

		public static void WriteXaml(TextWriter writer, object obj)
		{
			var context = new WriterContext();
			var root = WriteObject(obj, context);
			// Every prefix is declared once, on the root.
			context.SetNamespace(root);
			root.Save(writer);
		}

		public static object Load(Stream stream)
		{
			return Load(XElement.Load(stream), new ParseContext());
		}

		internal static XElement WriteObject(object obj, WriterContext context)
		{
			if (obj == null)
			{
				context.Define(BuiltIn);
				return new XElement(BuiltIn + "Null");
			}
			string id;
			if (context.InObjectMap(obj, out id))
			{
				return new XElement(BuiltIn + "ObjectRef", new XAttribute("ID", id));
			}
			var writer = GetObjectWriter(obj, context);
			var node = writer.CreateNode(context, obj);
			writer.WriteContent(context, node, obj);
			return node;
		}

		internal static IXamlObjectWriter GetObjectWriter(object obj, WriterContext context)
		{
			var type = obj.GetType();
			if (type == typeof(byte[]))
				return Object<ByteArrayXamlWriter>.Instance;
			if (type.IsArray)
				return Object<ArrayXamlWriter>.Instance;
			return mWriters.GetOrAdd(type, CreateWriter);
		}

		static IXamlObjectWriter CreateWriter(Type type)
		{
			if (!typeof(IDFXamlValueExport).IsAssignableFrom(type))
			{
				if (typeof(IList).IsAssignableFrom(type))
					return new ListXamlWriter();
				if (typeof(IDictionary).IsAssignableFrom(type))
					return new DictionaryXamlWriter();
			}
			return new XamlWriter(type);
		}

		internal static object Load(XElement node, ParseContext context)
		{
			// The element being read is pushed so prefixes in attribute values resolve in its scope.
			context.Items.Push("node", node);
			try
			{
				var type = context.NamespaceCache.Get(node.Name.Namespace).ResolveType(node.Name.LocalName);
				var loader = GetLoader(type);
				var obj = loader.Create(context, node);
				// Registered before the content is read, so references back to it resolve.
				var id = node.Attribute(BuiltIn + "ID");
				if (id != null)
				{
					context.IDs[id.Value] = obj;
				}
				loader.Fill(context, node, obj);
				var extension = obj as ValueExtension;
				return extension != null ? extension.Parse(context) : obj;
			}
			finally
			{
				context.Items.Pop("node");
			}
		}

		internal static IObjectLoader GetLoader(Type type)
		{
			return mLoaders.GetOrAdd(type, CreateLoader);
		}

		static IObjectLoader CreateLoader(Type type)
		{
			if (type == typeof(Array))
				return new ArrayLoader();
			if (!typeof(IDFXamlValueExport).IsAssignableFrom(type))
			{
				if (typeof(IList).IsAssignableFrom(type))
					return new ListLoader(type);
				if (typeof(IDictionary).IsAssignableFrom(type))
					return new DictionaryLoader(type);
			}
			var converter = Util.GetTypeConverter(type);
			if (converter.CanConvertFrom(typeof(string)))
				return new TypeConverterLoader(converter);
			return new DFXamlElement(type);
		}

		/// <summary>
		/// "clr-namespace:NS;assembly=ASM", where ASM is the name an AsDFXamlAssembly attribute gives
		/// the assembly, or else its own name.
		/// </summary>
		public static string CreateXamlNamespace(Type type)
		{
			return "clr-namespace:" + type.Namespace + ";assembly=" + GetXamlAssemblyName(type.Assembly);
		}

		static string GetXamlAssemblyName(Assembly assembly)
		{
			var attr = assembly.EGetAttribute<AsDFXamlAssemblyAttribute>();
			return attr != null ? attr.Assembly : assembly.GetName().Name;
		}

		/// <summary>
		/// Maps an assembly name read from a namespace to the loaded assembly that writes its types
		/// under that name; other names are returned as they are.
		/// </summary>
		public static string MapAssembly(string assemblyName)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var attr = assembly.EGetAttribute<AsDFXamlAssemblyAttribute>();
				if (attr != null && attr.Assembly == assemblyName)
				{
					return assembly.FullName;
				}
			}
			return assemblyName;
		}
	}
}
