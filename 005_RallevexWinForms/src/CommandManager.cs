/*
 * Turns ICommand objects into buttons, check boxes, tool-strip items and menus, and keeps each
 * one's enabled state in step with its command. Every creator that wires a handler routes it
 * through an ExceptionCatcher bound to the shared UISpace. It registers the command in that space
 * by name and adds a command/setter pair to mPairs. On each Application.Idle the manager asks
 * every paired command for GetEnabled and pushes the answer into its setter, so enabling follows
 * application state without explicit refreshes. Dispose only unhooks the idle handler; pairs are
 * never removed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Rallevex.WinForms
{
	public class CommandManager : IDisposable
	{
		readonly UISpace mSpace;
		/// <summary>
		/// One entry per created item, where the action writes the enabled flag to that item; the
		/// list grows with every creation call.
		/// </summary>
		IList<KeyValuePair<ICommand, Action<bool>>> mPairs = new List<KeyValuePair<ICommand, Action<bool>>>();

		public CommandManager(UISpace space)
		{
			mSpace = space;
			// Application.Idle is a static event, so this subscription keeps the manager reachable
			// until Dispose removes it.
			Application.Idle += new EventHandler(Application_Idle);
		}

		void Application_Idle(object sender, EventArgs e)
		{
			// Runs on the UI thread each time its message queue empties, so every command's
			// GetEnabled is called very often and should stay cheap.
			foreach (var pair in mPairs)
				pair.Value(pair.Key.GetEnabled(mSpace));
		}

		public Button CreateButton(ICommand command)
		{
			return CreateButton(command.Name, command);
		}

		public Button CreateButton(string name, ICommand command)
		{
			Button button = new Button();
			button.Text = command.GetText(mSpace);
			button.AutoSize = true;
			button.Click += new ExceptionCatcher(command, mSpace).UIExecute;
			AddAutoEnable(command, button);
			mSpace.AddAction(name, command);
			return button;
		}

		public ToolStripLabel CreateStripLabel(ICommand command)
		{
			ToolStripLabel label = new ToolStripLabel(command.GetText(mSpace));
			mSpace.AddAction(command);
			AddAutoEnable(command, delegate(bool x) { label.Enabled = x; });
			return label;
		}

		public ToolStripTextBox CreateStripTextBox(ICommand command)
		{
			ToolStripTextBox textBox = new ToolStripTextBox();
			// The command runs on every text change, and while it runs ExceptionCatcher exposes
			// the text box as space["_sender"].
			textBox.TextChanged += new ExceptionCatcher(command, mSpace).UIExecute;
			mSpace.AddAction(command);
			AddAutoEnable(command, delegate(bool x) { textBox.Enabled = x; });
			return textBox;
		}

		public ToolStripComboBox CreateStripComboBox(ICommand command)
		{
			ToolStripComboBox comboBox = new ToolStripComboBox();
			comboBox.SelectedIndexChanged += new ExceptionCatcher(command, mSpace).UIExecute;
			mSpace.AddAction(command);
			AddAutoEnable(command, delegate(bool x) { comboBox.Enabled = x; });
			return comboBox;
		}

		public void AddAutoEnable(ICommand command, Control con)
		{
			AddAutoEnable(command, delegate(bool x) { con.Enabled = x; });
		}

		public void AddAutoEnable(ICommand command, Action<bool> setter)
		{
			mPairs.Add(new KeyValuePair<ICommand, Action<bool>>(command, setter));
		}

		public CheckBox CreateCheckBox(ICommand command)
		{
			return CreateCheckBox(command.Name, command);
		}

		public CheckBox CreateCheckBox(string name, ICommand command)
		{
			CheckBox box = new CheckBox();
			box.Text = command.GetText(mSpace);
			box.AutoSize = true;
			box.CheckedChanged += new ExceptionCatcher(command, mSpace).UIExecute;
			AddAutoEnable(command, box);
			mSpace.AddAction(name, command);
			return box;
		}

		public ToolStripItem CreateStripButton(ICommand command)
		{
			// The shared separator instance is matched by reference and becomes a plain
			// ToolStripSeparator with no handler, no enable polling and no registration.
			if (ReferenceEquals(command, Commands.SepCommand.Default))
				return new ToolStripSeparator();
			ToolStripButton button = new ToolStripButton(command.GetText(mSpace));
			button.Click += new ExceptionCatcher(command, mSpace).UIExecute;
			AddAutoEnable(command, delegate(bool x) { button.Enabled = x; });
			mSpace.AddAction(command.Name, command);
			return button;
		}

		public ToolStripItem CreateStripMenuItem(ICommand command)
		{
			return CreateStripMenuItem(command.Name, command);
		}

		public ToolStripItem CreateStripMenuItem(string name, ICommand command)
		{
			if (ReferenceEquals(command, Commands.SepCommand.Default))
				return new ToolStripSeparator();
			ToolStripMenuItem menuItem = new ToolStripMenuItem(command.GetText(mSpace));
			menuItem.Click += new ExceptionCatcher(command, mSpace).UIExecute;
			// Shortcut members are defined from Keys flag combinations, so the cast gives the
			// matching key chord, and Shortcut.None becomes Keys.None.
			menuItem.ShortcutKeys = (Keys)command.Hotkey;
			AddAutoEnable(command, delegate(bool x) { menuItem.Enabled = x; });
			mSpace.AddAction(name, command);
			return menuItem;
		}

		public ContextMenuStrip CreateContextMenuStrip(params ICommand[] commands)
		{
			ContextMenuStrip contextMenu = new ContextMenuStrip();
			foreach (ICommand command in commands)
				contextMenu.Items.Add(CreateStripMenuItem(command));
			// Items built here carry no images, so the image margin is hidden.
			contextMenu.ShowImageMargin = false;
			return contextMenu;
		}

		public ToolStripMenuItem CreateStripMenu(string text, params ICommand[] commands)
		{
			ToolStripMenuItem menu = new ToolStripMenuItem();
			menu.Text = text;
			foreach (ICommand command in commands)
				menu.DropDownItems.Add(CreateStripMenuItem(command));
			return menu;
		}

		public void Dispose()
		{
			Application.Idle -= new EventHandler(Application_Idle);
		}
	}
}
