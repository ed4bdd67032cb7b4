/*
 * Builds a SpaceForm with a title box, a serial box and a multiline editor, and registers the
 * editor and the status bar in the form's UISpace under names. One array of edit commands feeds
 * the context menu, the tool bar, the edit menu and a button, and each command finds the editor
 * through its registered name. Title, serial and editor text are written in SaveCustomState and
 * read back in the same order in RestoreCustomState.
 */
using System.Drawing;
using System.Windows.Forms;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.Utils.IO;
using Rallevex.WinForms;
using Rallevex.WinForms.Commands;
using Rallevex.WinForms.Controls;
using Rallevex.WinForms.DataForm;

namespace WinFormsExample
{
    /// <summary>
    /// A note with a title, a serial number and a body. The edit commands sit in the menu, the
    /// tool bar and the editor's context menu; the note is kept between runs in IsolatedStorage.
    /// </summary>
    public sealed class NoteForm : SpaceForm
    {
        private readonly TitleBox mTitle;
        private readonly SerialInputBox mSerial;
        private readonly TextBox mEditor;

        public NoteForm()
        {
            Text = "Rallevex.WinForms";
            ClientSize = new Size(460, 320);

            TableLayoutPanel fields = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Top, AutoSize = true };
            // The TitleBox goes into fields, and its AttachedControl is the text box holding the
            // title.
            mTitle = new TitleBox(fields, "标题");
            mTitle.AttachedControl.Width = 300;
            fields.Controls.Add(new Label { Text = "序号:", AutoSize = true, Anchor = AnchorStyles.Right });
            mSerial = new SerialInputBox();
            fields.Controls.Add(mSerial);
            // The label's text comes from Note's Body field rather than from a literal.
            fields.Controls.Add(new DFLabel { DFField = DFInfo.Get(typeof(Note)).Fields["Body"], AutoSize = true });

            mEditor = new TextBox { Multiline = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            // The commands reach the editor only through the key "editor", so it must match the
            // strings given to the copy, cut and paste commands and the lookup in
            // WordCountCommand.
            UISpace["editor"] = mEditor;

            // This one array is shared by four places, and edit[4] below relies on
            // WordCountCommand being fifth, so inserting a command shifts that index.
            ICommand[] edit = { new CopyCommand("editor"), new CutCommand("editor"),
                new PasteCommand { Editor = "editor" }, SepCommand.Default, new WordCountCommand() };
            mEditor.ContextMenuStrip = CommandManager.CreateContextMenuStrip(edit);

            ToolStrip tools = new ToolStrip();
            foreach (ICommand command in edit)
                tools.Items.Add(CommandManager.CreateStripButton(command));

            MenuStrip menu = new MenuStrip();
            menu.Items.Add(CommandManager.CreateStripMenu("文件", new CloseCommand()));
            menu.Items.Add(CommandManager.CreateStripMenu("编辑", edit));
            MainMenuStrip = menu;

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(CommandManager.CreateButton(edit[4]));
            // The clear button is enabled only while the editor holds text.
            buttons.Controls.Add(new ActionButton(new UIAction("清空", () => mEditor.TextLength > 0, () => mEditor.Clear())));

            StatusBar status = new StatusBar { Text = "就绪" };
            UISpace["status"] = status;

            // WinForms docks the last-added control first, so the Fill editor, added first, is
            // docked last and takes whatever space the other controls leave.
            Controls.Add(mEditor);
            Controls.Add(fields);
            Controls.Add(buttons);
            Controls.Add(tools);
            Controls.Add(menu);
            Controls.Add(status);
        }

        protected override void SaveCustomState(RallevexBinaryWriter writer)
        {
            // The field order here must match the reads in RestoreCustomState.
            writer.Write(mTitle.GetFromUI());
            writer.Write(mSerial.Text);
            writer.Write(mEditor.Text);
        }

        protected override void RestoreCustomState(RallevexBinaryReader reader)
        {
            // Reads title, serial and body in the same order SaveCustomState wrote them.
            mTitle.ApplyToUI(reader.ReadString());
            mSerial.Text = reader.ReadString();
            mEditor.Text = reader.ReadString();
        }
    }
}
