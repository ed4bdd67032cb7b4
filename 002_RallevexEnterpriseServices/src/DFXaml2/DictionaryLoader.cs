/*
 * Loads a dictionary from an element. Create builds an empty instance with the base loader's
 * Creator, and Fill then walks the child elements. Element extensions such as x:Extra claim the
 * children they handle. Every other child is loaded and stored under its x:Key, converted to the
 * dictionary's key type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Adds each child under its x:Key, converted to the key type of IDictionary&lt;K,V&gt;
	/// (string for other dictionaries).
	/// </summary>
	sealed class DictionaryLoader : LoaderBase, IObjectLoader
	{
		readonly TypeConverter mKeyConverter;

		public DictionaryLoader(Type type) : base(type)
		{
			// The implemented interfaces are searched, so a class implementing
			// IDictionary<int,string> gets an int key converter.
			var generic = type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IDictionary<,>));
			mKeyConverter = Util.GetTypeConverter(generic != null ? generic.GetGenericArguments()[0] : typeof(string));
		}

		public object Create(ParseContext context, XElement node)
		{
			return Creator();
		}

		public void Fill(ParseContext context, XElement node, object obj)
		{
			var dict = (IDictionary)obj;
			foreach (var item in node.Elements())
			{
				if (!Util.TryParseElementExtension(obj, item, context))
				{
					var key = mKeyConverter.ConvertFromInvariantString(item.Attribute(DFXamlUtil.BuiltIn + "Key").Value);
					// The indexer overwrites, so if two children share an x:Key, the later child's
					// value is kept.
					dict[key] = DFXamlUtil.Load(item, context);
				}
			}
		}
	}
}
