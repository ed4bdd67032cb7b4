/*
 * Command that closes the form stored under "this" in the UISpace, where SpaceForm registers
 * itself; it is always enabled and has no hotkey.
 */
using System.Windows.Forms;

namespace Rallevex.WinForms.Commands
{
	public sealed class CloseCommand : ICommand
	{
		public void Execute(UISpace space)
		{
			((Form)space["this"]).Close();
		}

		public string GetText(UISpace space)
		{
			return "关闭";
		}

		public bool GetEnabled(UISpace space)
		{
			return true;
		}

		public Shortcut Hotkey
		{
			get { return Shortcut.None; }
		}

		public string Name
		{
			get { return "Close"; }
		}
	}
}
