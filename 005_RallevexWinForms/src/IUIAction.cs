namespace Rallevex.WinForms
{
	/// <summary>
	/// An action bound to one control, such as ActionButton.
	/// </summary>
	public interface IUIAction
	{
		string Text { get; }

		bool Enabled { get; }

		void Execute();
	}
}
