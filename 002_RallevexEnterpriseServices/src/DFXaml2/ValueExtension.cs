namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// A "{Type args}" attribute value, or a built-in element, that stands for the value Parse
	/// returns.
	/// </summary>
	abstract class ValueExtension
	{
		public abstract object Parse(ParseContext context);
	}
}
