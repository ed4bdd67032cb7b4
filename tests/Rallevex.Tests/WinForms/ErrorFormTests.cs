/*
 * Checks that an exception thrown by a command's Execute is caught and shown in a modal error
 * dialog, both from a button click and from ExecuteAction by name. FailCommand throws whatever
 * Error holds at the time. Each failing step opens the dialog. The step after it runs inside the
 * dialog's loop, reads its caption and text, and closes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Rallevex.WinForms;
using Xunit;

namespace Rallevex.Tests.WinForms
{
    [Collection("WinForms")]
    public class ErrorFormTests
    {
        private sealed class FailCommand : ICommand
        {
            public Exception Error;

            public string Name
            { get { return "Fail"; } }

            public string GetText(UISpace space)
            { return "保存"; }

            public bool GetEnabled(UISpace space)
            { return true; }

            public Shortcut Hotkey
            { get { return Shortcut.None; } }

            public void Execute(UISpace space)
            { throw Error; }
        }

        [Fact]
        public void ACommandsExceptionIsCaughtAndShownInTheErrorDialog()
        {
            UI.Run(() =>
            {
                // An exception with an inner IOException; the dialog is expected to show both
                // messages, one per line.
                FailCommand command = new FailCommand { Error = new ApplicationException("保存失败", new IOException("磁盘已满")) };
                TestForm form = new TestForm();
                Button button = form.Commands.CreateButton(command);
                form.Controls.Add(button);
                // Slots 0 and 1 take the first dialog's caption and text, and slots 2 and 3 take
                // the second's.
                string[] shown = new string[4];
                // Each click blocks in the dialog's modal loop; the step after it runs inside
                // that loop, reads the dialog and closes it.
                Action<int> closeDialog = i =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().Single(f => f != form);
                    shown[i] = dialog.Text;
                    // Mono's MessageBox form keeps its text in this field.
                    shown[i + 1] = (string)dialog.GetType().GetField("msgbox_text",
                        BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                    dialog.Close();
                };
                UI.Loop(form,
                    () => button.PerformClick(),
                    () => closeDialog(0),
                    () =>
                    {
                        // After the click handler is done, no "_sender" entry may be left behind
                        // in the space.
                        Assert.False(form.Space.ContainsKey("_sender"));
                        command.Error = new InvalidOperationException("坏了");
                        form.Space.ExecuteAction("Fail");
                    },
                    () => closeDialog(2));

                Assert.Equal("错误", shown[0]);
                // For the ApplicationException, the text is the outer and then the inner message,
                // each followed by a newline.
                Assert.Equal("保存失败" + Environment.NewLine + "磁盘已满" + Environment.NewLine, shown[1]);
                Assert.Equal("错误", shown[2]);
                // For the InvalidOperationException, the text is the full exception string with
                // its stack trace, so the throwing method appears in it.
                Assert.StartsWith("System.InvalidOperationException: 坏了", shown[3]);
                Assert.Contains("FailCommand.Execute", shown[3]);
            });
        }
    }
}
