/*
 * Drives one ICommand through the three controls a form's CommandManager builds for it, inside a
 * real message loop: a button, a menu item and a tool strip button. The first loop step checks the
 * text and the separator. It checks that a click, a tool strip click and the hotkey each run the
 * command once, then disables it. The second step runs after idle ticks. It checks that all three
 * controls turned disabled and that neither the named action nor the hotkey runs the command any
 * more.
 */
using System.Windows.Forms;
using Rallevex.WinForms;
using Rallevex.WinForms.Commands;
using Xunit;

namespace Rallevex.Tests.WinForms
{
    [Collection("WinForms")]
    public class CommandManagerTests
    {
        /// <summary>
        /// Counts executions and takes its enabled state from a field the test flips, so the idle
        /// update of the controls can be observed.
        /// </summary>
        private sealed class CountCommand : ICommand
        {
            public int Count;
            public bool Enabled = true;

            public string Name
            { get { return "Count"; } }

            public string GetText(UISpace space)
            { return "计数"; }

            public bool GetEnabled(UISpace space)
            { return Enabled; }

            public Shortcut Hotkey
            { get { return Shortcut.CtrlK; } }

            public void Execute(UISpace space)
            { Count++; }
        }

        [Fact]
        public void ControlsRunTheirCommandOnClickAndHotkeyAndFollowItsEnabledStateOnIdle()
        {
            UI.Run(() =>
            {
                CountCommand command = new CountCommand();
                TestForm form = new TestForm();
                Button button = form.Commands.CreateButton(command);
                // SepCommand.Default becomes the separator at drop-down index 1, after the
                // command's own item at index 0.
                ToolStripMenuItem menu = form.Commands.CreateStripMenu("编辑", command, SepCommand.Default);
                MenuStrip menuStrip = new MenuStrip();
                menuStrip.Items.Add(menu);
                ToolStrip toolStrip = new ToolStrip();
                toolStrip.Items.Add(form.Commands.CreateStripButton(command));
                form.Controls.AddRange(new Control[] { button, toolStrip, menuStrip });

                UI.Loop(form,
                    () =>
                    {
                        Assert.Equal("计数", button.Text);
                        Assert.IsType<ToolStripSeparator>(menu.DropDownItems[1]);
                        button.PerformClick();
                        toolStrip.Items[0].PerformClick();
                        Assert.True(form.Press(button, Keys.Control | Keys.K));
                        // Three: one each from the button click, the tool strip click and the
                        // Ctrl+K hotkey.
                        Assert.Equal(3, command.Count);
                        // Disabling here and asserting in the next step relies on UI.Loop leaving
                        // idle ticks between steps, which is when the controls re-read GetEnabled.
                        command.Enabled = false;
                    },
                    () =>
                    {
                        Assert.False(button.Enabled);
                        Assert.False(menu.DropDownItems[0].Enabled);
                        Assert.False(toolStrip.Items[0].Enabled);
                        form.Space.ExecuteAction("Count");
                        form.Press(button, Keys.Control | Keys.K);
                        // Still three, because a disabled command is run neither by name nor by
                        // its hotkey.
                        Assert.Equal(3, command.Count);
                    });
            });
        }
    }
}
