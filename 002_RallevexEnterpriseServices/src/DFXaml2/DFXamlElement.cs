/*
 * Loads an element into a new instance of the loader's type. Create builds the object, then Fill
 * applies the element's attributes that have no namespace as property values. Element content is
 * applied either as text for the content property or as child elements. Attributes with a
 * namespace and unknown names are ignored, and event attributes throw NotSupportedException.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	sealed class DFXamlElement : LoaderBase, IObjectLoader
	{
		public DFXamlElement(Type type) : base(type)
		{}

		public object Create(ParseContext context, XElement node)
		{
			return Creator();
		}

		public void Fill(ParseContext context, XElement node, object obj)
		{
			var objType = obj.GetType();
			var objInfo = DFXamlObjectInfo.Get(objType);
			
			foreach (var attr in node.Attributes())
			{
				if (attr.Name.Namespace != XNamespace.None)
				{}
				else if (objInfo.TryGetProperty(attr.Name.LocalName, out DFXamlPropInfo p))
				{
					SetProperty(obj, p, attr.Value, context);
				}
				else if (objInfo.TryGetEvent(attr.Name.LocalName, out DFXamlEventInfo e))
				{
					SetEvent(obj, e, attr.Value, context);
				}
				else
				{
					///忽略多余的属性
				}
			}
			
			#region TextNode方法: 以CLRProperty的形式给对象赋值
			// The first text node that is not blank is applied and filling stops, so any child
			// elements are not read.
			var textNode = (XText)node.Nodes().FirstOrDefault(x => x.NodeType == XmlNodeType.Text && ((XText)x).Value.Trim().Length != 0);
			if (textNode != null)
			{
				SetProperty(obj, objInfo.ContentProperty, textNode.Value, context);
				return;
			}
			#endregion
			
			foreach (var item in node.Elements())
			{
				// Element extensions get the first chance to handle a child; a plain object
				// element goes to the content property.
				if (Util.TryParseElementExtension(obj, item, context))
				{}
				else if (!Util.IsPropertyElement(item))
				{
					/// content-property
					ParseObjectProperty(obj, objInfo.ContentProperty, item, context);
				}
				else
				{
					// A tag such as Owner.Items names the property Items; names the type lacks are
					// skipped.
					if (objInfo.TryGetProperty(GetPropertyName(item.Name.LocalName), out var prop))
					{
						ParseObjectProperty(obj, prop, item, context);
					}
				}
			}
		}

		private static void SetProperty(object obj, DFXamlPropInfo p, string value, ParseContext context)
		{
			object val;
			// Extension syntax takes precedence; otherwise the text is converted by the property's
			// parser.
			if (!Util.AsExtension(context, value, out val))
				p.TryParse(value, out val);
			p.SetValue(obj, val);
		}

		private static void ParseObjectProperty(object result, DFXamlPropInfo prop, XElement node, ParseContext context)
		{
			if (!prop.IsReadOnly)
			{
				// For a property element, the object to load is its wrapped child rather than the
				// tag itself.
				var tt = Util.IsPropertyElement(node) ? Util.GetSubElementNode(node) : node;
				prop.SetValue(result, DFXamlUtil.Load(tt, context));
				return;
			}

			// A read-only property is filled in place on its current value, for example a
			// collection the object already holds, and the explicit-fill item is set in the
			// context first.
			var obj = prop.GetValue(result);
			context.Items["explict_fill"] = true;
			DFXamlUtil.GetLoader(obj.GetType()).Fill(context, node, obj);
		}

		private static void SetEvent(object result, DFXamlEventInfo e, string methodName, ParseContext context)
		{
			throw new NotSupportedException("DFXaml的事件特性暂时取消");
		}

		private static string GetPropertyName(string tagName)
		{
			// With no dot, IndexOf gives -1 and the whole tag is kept.
			return tagName.Substring(tagName.IndexOf('.') + 1);
		}
	}
}
