using System;
using System.Windows.Forms;

namespace WinFormsExample
{
    /// <summary>
    /// An example of the Rallevex.WinForms library: one SpaceForm with commands and controls.
    /// Under Mono it needs an X display (xvfb-run -a mono WinFormsExample.exe).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new NoteForm());
        }
    }
}
