/*
 * Checks the stock edit commands against a TextBox registered in the form's UISpace under
 * "editor", using the real clipboard. It also checks that CloseCommand closes and disposes the
 * form. Each command is placed on a context menu and then reached by name through ExecuteAction.
 */
using System.Windows.Forms;
using Rallevex.WinForms.Commands;
using Xunit;

namespace Rallevex.Tests.WinForms
{
    [Collection("WinForms")]
    public class CommandsTests
    {
        [Fact]
        public void EditCommandsWorkOnTheNamedEditorAndTheClipboardAndCloseClosesTheForm()
        {
            UI.Run(() =>
            {
                TestForm form = new TestForm();
                TextBox editor = new TextBox { Text = "hello world" };
                form.Controls.Add(editor);
                form.Space["editor"] = editor;
                editor.ContextMenuStrip = form.Commands.CreateContextMenuStrip(new CopyCommand("editor"),
                    new CutCommand("editor"), new PasteCommand { Editor = "editor" }, SepCommand.Default, new CloseCommand());

                UI.Loop(form, () =>
                {
                    Assert.IsType<ToolStripSeparator>(editor.ContextMenuStrip.Items[3]);
                    // Copy with an empty selection must leave the clipboard as it was.
                    Clipboard.SetText("old");
                    editor.Select(0, 0);
                    form.Space.ExecuteAction("Copy");
                    Assert.Equal("old", Clipboard.GetText());

                    editor.Select(0, 5);
                    form.Space.ExecuteAction("Copy");
                    Assert.Equal("hello", Clipboard.GetText());
                    // Worked example: characters 5 to 10 of "hello world" are " world". Cut leaves
                    // "hello", and Paste at position 0 then gives " worldhello".
                    editor.Select(5, 6);
                    form.Space.ExecuteAction("Cut");
                    Assert.Equal("hello", editor.Text);
                    Assert.Equal(" world", Clipboard.GetText());
                    editor.Select(0, 0);
                    form.Space.ExecuteAction("Paste");
                    Assert.Equal(" worldhello", editor.Text);

                    form.Space.ExecuteAction("Close");
                });
                // Close ran in the last step, so Application.Run returned with the form already
                // disposed.
                Assert.True(form.IsDisposed);
            });
        }
    }
}
