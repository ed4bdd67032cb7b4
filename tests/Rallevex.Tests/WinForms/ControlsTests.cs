/*
 * Exercises several custom controls, each on its own UI thread. A labeled text box tracks an edit
 * against the value last applied and can undo it. A serial input box refuses characters outside
 * its set, uppercases the rest and moves focus when a part is full. The tests also cover an
 * ActionButton following its UIAction, a control that paints itself yet cannot be selected, and a
 * DFLabel taking its text from a field's DFPrompt. WinFormsGoods is the DF class whose prompt the
 * label test reads.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.WinForms;
using Rallevex.WinForms.Controls;
using Rallevex.WinForms.DataForm;
using Xunit;

namespace Rallevex.Tests.WinForms
{
    [DFClass]
    public class WinFormsGoods
    {
        [DFPrompt("品名")]
        public string Title { get; set; }
    }

    [Collection("WinForms")]
    public class ControlsTests
    {
        /// <summary>
        /// Maps the string value straight to the attached control's Text, which is all
        /// LabeledTextBox needs here.
        /// </summary>
        private sealed class NameBox : LabeledTextBox<string>
        {
            public NameBox(Control parent) : base(parent, "名称") { }

            protected override string Value
            {
                get { return AttachedControl.Text; }
                set { AttachedControl.Text = value; }
            }
        }

        private sealed class Swatch : RallevexGraphicControl
        {
            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.Clear(Color.Red);
            }
        }

        [Fact]
        public void LabeledControlMarksAnEditOnItsLabelAndItsMenuUndoesIt()
        {
            UI.Run(() =>
            {
                using (Form form = new Form())
                {
                    NameBox box = new NameBox(form);
                    // ApplyToUI sets the baseline, so the box starts unmodified. A direct edit of
                    // the text afterwards marks it modified and bolds the label.
                    box.ApplyToUI("甲");
                    Assert.False(box.Modified);
                    box.AttachedControl.Text = "乙";
                    Assert.True(box.Modified);
                    Assert.True(box.Label.Font.Bold);

                    // The first item of the label's context menu puts back the value last applied,
                    // clearing both the modified flag and the bold font.
                    box.Label.ContextMenuStrip.Items[0].PerformClick();
                    Assert.Equal("甲", box.GetFromUI());
                    Assert.False(box.Modified);
                    Assert.False(box.Label.Font.Bold);
                }
            });
        }

        [Fact]
        public void SerialInputBoxTakesCharsOfItsSetAndMovesOnWhenABoxIsFull()
        {
            // WndProc with WM_CHAR is the path a typed key takes into the focused box.
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            UI.Run(() =>
            {
                using (Form form = new Form())
                {
                    SerialInputBox serial = new SerialInputBox { Format = "xx-xx" };
                    form.Controls.Add(serial);
                    form.Show();
                    serial.Controls[0].Select();
                    foreach (char c in "a*bC")
                    {
                        // The focused box is looked up again for each character, so once the first
                        // box is full the rest go to whichever box took focus.
                        Control box = form.ActiveControl;
                        wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x102, (IntPtr)c, IntPtr.Zero) });
                    }
                    // Worked example for "a*bC" with format "xx-xx": '*' is refused, and 'a' and
                    // 'b' fill the first box as "AB". Focus moves on, and 'C' lands in the second
                    // box, giving "AB-C".
                    Assert.Same(serial.Controls[1], form.ActiveControl);
                    Assert.Equal("AB-C", serial.Text);
                }
            });
        }

        [Fact]
        public void ActionButtonRunsItsActionAndFollowsItsEnabledStateOnIdle()
        {
            UI.Run(() =>
            {
                bool enabled = true;
                int runs = 0;
                Form form = new Form();
                ActionButton button = new ActionButton(new UIAction("运行", () => enabled, () => runs++));
                form.Controls.Add(button);
                UI.Loop(form,
                    () =>
                    {
                        Assert.Equal("运行", button.Text);
                        button.PerformClick();
                        Assert.Equal(1, runs);
                        // Turning the flag off shows on the button only after the idle ticks
                        // UI.Loop leaves before the next step.
                        enabled = false;
                    },
                    () => Assert.False(button.Enabled));
            });
        }

        [Fact]
        public void GraphicControlPaintsItselfAndIsNotSelectable()
        {
            UI.Run(() =>
            {
                using (Form form = new Form())
                using (Bitmap bitmap = new Bitmap(20, 20))
                {
                    Swatch swatch = new Swatch { Size = new Size(20, 20) };
                    form.Controls.Add(swatch);
                    form.Show();
                    // DrawToBitmap makes the control paint into the bitmap, so the red cleared in
                    // OnPaint is read back at the centre pixel.
                    swatch.DrawToBitmap(bitmap, new Rectangle(0, 0, 20, 20));
                    Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(10, 10).ToArgb());
                    Assert.False(swatch.CanSelect);
                }
            });
        }

        [Fact]
        public void DFLabelShowsThePromptOfItsField()
        {
            UI.Run(() =>
            {
                using (DFLabel label = new DFLabel { Text = "?" })
                {
                    label.DFField = DFInfo.Get(typeof(WinFormsGoods)).Fields["Title"];
                    Assert.Equal("品名", label.Text);
                    // Clearing the field keeps the last prompt rather than going back to the
                    // original "?".
                    label.DFField = null;
                    Assert.Equal("品名", label.Text);
                }
            });
        }
    }
}
