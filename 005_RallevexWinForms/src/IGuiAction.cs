namespace Rallevex.WinForms
{
	/// <summary>
	/// An action registered in a UISpace under its name and run against that space.
	/// </summary>
	public interface IGuiAction
	{
		string Name { get; }

		void Execute(UISpace space);
	}
}
