using System.Windows.Forms;
using Rallevex.WinForms;

namespace WinFormsExample
{
    /// <summary>
    /// Counts the characters of the editor into the status bar; enabled while there is text.
    /// </summary>
    public sealed class WordCountCommand : ICommand
    {
        public string Name
        { get { return "WordCount"; } }

        public string GetText(UISpace space)
        { return "字数"; }

        public bool GetEnabled(UISpace space)
        { return ((TextBox)space["editor"]).TextLength > 0; }

        public Shortcut Hotkey
        { get { return Shortcut.CtrlW; } }

        public void Execute(UISpace space)
        { space.SetStatus("字数: " + ((TextBox)space["editor"]).TextLength); }
    }
}
