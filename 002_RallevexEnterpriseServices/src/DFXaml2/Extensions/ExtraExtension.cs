using System.Xml.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2.Extensions
{
	/// <summary>
	/// &lt;x:Extra&gt; hands the object it holds back to IDFXamlHasExtraValue.ExtraValue.
	/// </summary>
	internal sealed class ExtraExtension : IElementExtension
	{
		public void OnElement(object obj, XElement node, ParseContext context)
		{
			((IDFXamlHasExtraValue)obj).ExtraValue = DFXamlUtil.Load(Util.GetSubElementNode(node), context);
		}
	}
}
