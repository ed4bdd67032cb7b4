using System.Windows.Forms;

namespace Rallevex.WinForms
{
	/// <summary>
	/// An action that CommandManager turns into buttons and menu items: text, enabled state and
	/// hotkey are read from the command.
	/// </summary>
	public interface ICommand : IGuiAction
	{
		string GetText(UISpace space);

		bool GetEnabled(UISpace space);

		Shortcut Hotkey { get; }
	}
}
