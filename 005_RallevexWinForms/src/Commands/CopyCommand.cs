/*
 * Clipboard commands for a TextBox that is looked up by key in the UISpace on each call rather
 * than held directly. EditCommandBase stores that key. Copy and cut are enabled only while the box
 * has a selection, and paste only while the clipboard holds text.
 */
using System;
using System.Windows.Forms;

namespace Rallevex.WinForms.Commands
{
	public abstract class EditCommandBase
	{
		/// <summary>
		/// Key of the TextBox in the UISpace; with the parameterless constructors it stays null
		/// until Editor is set, and a lookup with a null key fails.
		/// </summary>
		string mEditor;

		protected EditCommandBase() { }

		protected EditCommandBase(string editor)
		{
			mEditor = editor;
		}

		public string Editor
		{
			get { return mEditor; }
			set { mEditor = value; }
		}

		protected TextBox GetEditor(UISpace space)
		{ return (TextBox)space[mEditor]; }
	}

	public sealed class CopyCommand : EditCommandBase, ICommand
	{
		public CopyCommand() { }

		public CopyCommand(string editor): base(editor) { }

		public void Execute(UISpace space)
		{
			GetEditor(space).Copy();
		}

		public string GetText(UISpace space)
		{
			return "复制";
		}

		public bool GetEnabled(UISpace space)
		{
			// A zero SelectionLength, such as a bare caret, disables the command.
			return !GetEditor(space).SelectionLength.Equals(0);
		}

		public Shortcut Hotkey
		{
			get { return Shortcut.CtrlC; }
		}

		public string Name
		{
			get { return "Copy"; }
		}
	}

	public sealed class CutCommand : EditCommandBase, ICommand
	{
		public CutCommand() { }

		public CutCommand(string editor): base(editor) { }

		public string GetText(UISpace space)
		{
			return "剪切";
		}

		public bool GetEnabled(UISpace space)
		{
			return !GetEditor(space).SelectionLength.Equals(0);
		}

		public Shortcut Hotkey
		{
			get { return Shortcut.CtrlX; }
		}

		public void Execute(UISpace space)
		{
			GetEditor(space).Cut();
		}

		public string Name
		{
			get { return "Cut"; }
		}
	}

	public sealed class PasteCommand : EditCommandBase, ICommand
	{
		public string GetText(UISpace space)
		{
			return "粘贴";
		}

		public bool GetEnabled(UISpace space)
		{
			// Checks only the clipboard, not the editor's state.
			return System.Windows.Forms.Clipboard.ContainsText();
		}

		public Shortcut Hotkey
		{
			get { return Shortcut.CtrlV; }
		}

		public void Execute(UISpace space)
		{
			GetEditor(space).Paste();
		}

		public string Name
		{
			get { return "Paste"; }
		}
	}
}
