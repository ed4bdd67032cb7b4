namespace Rallevex.EnterpriseServices.DFXaml2.Extensions
{
	/// <summary>
	/// &lt;x:Null/&gt;: a null item of a list, array or dictionary.
	/// </summary>
	internal sealed class NullExtension : ValueExtension
	{
		public override object Parse(ParseContext context)
		{
			return null;
		}
	}
}
