/*
 * A labeled text box whose string value is simply the text of its attached control, read and
 * written directly.
 */
using System.Windows.Forms;
using Rallevex.WinForms.Controls;

namespace WinFormsExample
{
    public sealed class TitleBox : LabeledTextBox<string>
    {
        public TitleBox(Control parent, string prompt)
            : base(parent, prompt)
        {
        }

        protected override string Value
        {
            get { return AttachedControl.Text; }
            set { AttachedControl.Text = value; }
        }
    }
}
