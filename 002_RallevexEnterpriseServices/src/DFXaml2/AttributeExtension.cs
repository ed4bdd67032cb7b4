/*
 * Base for handlers that each process one attribute while parsing.
 */
using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	abstract class AttributeExtension
	{
		public abstract void OnAttribute(ParseContext context, XAttribute attr);
	}
}
