/*
 * Marker command whose single Default instance stands for a separator. CommandManager matches it
 * by reference, and its null Name keeps UISpace.AddAction from registering it.
 */
using System.Windows.Forms;

namespace Rallevex.WinForms.Commands
{
	public sealed class SepCommand : ICommand
	{
		public string GetText(UISpace space)
		{
			return "-";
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
			get { return null; }
		}

		public void Execute(UISpace space)
		{
		}

		private SepCommand()
		{
		}

		public static readonly SepCommand Default = new SepCommand(); 
	}
}
