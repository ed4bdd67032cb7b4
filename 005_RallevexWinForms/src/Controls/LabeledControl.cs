/*
 * Pairs a label with an editing control of type TCon, adds both to a parent, and tracks whether
 * the value changed since it was last applied. Subclasses supply Value and hook the control's
 * change events in InitControls to call MarkModified. A modified field shows its label in bold,
 * and the label's context menu has one item that restores RawValue. ApplyToUI stores the backing
 * value, shows it and starts tracking, and GetFromUI reads the current Value back.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Rallevex.WinForms.Controls
{
	public abstract class LabeledControl<TCon, TValue> where TCon : Control, new()
	{
		private readonly ContextMenuStrip mContextMenu;
		private readonly Label mLabel;
		private readonly TCon mAttachedControl;
		private readonly String mPrompt;

		private Boolean mModified;
		/// <summary>
		/// False until the first ApplyToUI or TrackModified, so change events fired while the
		/// control is first filled mark nothing.
		/// </summary>
		private Boolean mModifiedTracked;

		private TValue mRawValue;

		protected abstract TValue Value
		{
			get;
			set;
		}

		protected LabeledControl(Control parent, string prompt)
		{
			mPrompt = prompt;

			mLabel = NewLabel(prompt);
			parent.Controls.Add(mLabel);

			mAttachedControl = new TCon();
			parent.Controls.Add(mAttachedControl);

			mContextMenu = new ContextMenuStrip();
			mContextMenu.Opening += new CancelEventHandler(popupMenu_Opening);
			mContextMenu.Items.Add("取消修改", null, (sender, e) => Reset());
			mLabel.ContextMenuStrip = mContextMenu;

			// Called from the base constructor, so overrides run before any subclass constructor
			// body.
			InitControls();
		}

		protected ContextMenuStrip ContextMenu
		{
			get { return mContextMenu; }
		}

		private void Reset()
		{
			// Setting Value fires the change events and may mark the field; ResetModified then
			// clears the mark.
			Value = mRawValue;
			ResetModified();
		}

		public Label Label
		{
			get { return mLabel; }
		}

		void popupMenu_Opening(object sender, CancelEventArgs e)
		{
			ContextMenuStrip menu = (ContextMenuStrip)sender;
			// Item 0 is the reset item added in the constructor; it is greyed out unless the value
			// was changed.
			menu.Items[0].Enabled = Modified;
		}

		public TCon AttachedControl
		{
			get { return mAttachedControl; }
		}

		public string Prompt
		{
			get { return mPrompt; }
		}

		protected virtual void InitControls()
		{
		}

		private static Label NewLabel(string text)
		{
			return new Label()
			{
				Text = text + ":",
				AutoSize = true,
				Padding = new Padding(0, 0, 0, 4),
				Anchor = AnchorStyles.Bottom | AnchorStyles.Right
			};
		}

		#region 修改状态跟踪
		/// <summary>
		/// 控件的值如果被修改，经过了MarkModified，
		/// 会在Label上显示标记。
		/// 也可以直接调用ResetModified函数来重置修改状态。
		/// </summary>
		public Boolean Modified
		{
			get { return mModified; }
		}

		protected void MarkModified()
		{
			if (!mModifiedTracked)
				return;
			if (!mModified)
			{
				mModified = true;
				mLabel.Font = new Font(mLabel.Font, FontStyle.Bold);
			}
		}

		protected void ResetModified()
		{
			if (mModified)
			{
				mModified = false;
				mLabel.Font = new Font(mLabel.Font, FontStyle.Regular);
			}
		}
		
		public void TrackModified()
		{
			ResetModified();
			mModifiedTracked = true;
		} 
		#endregion

		protected TValue RawValue
		{
			get { return mRawValue; }
		}

		/// <summary>
		/// 获得控件值
		/// </summary>
		public TValue GetFromUI()
		{
			return Value;
		}

		/// <summary>
		/// 更新控件使用的后台数据，刷新控件值，清除Modified状态。
		/// </summary>
		public void ApplyToUI(TValue value)
		{
			mRawValue = value;
			// Trace: on the first call tracking is still off, so this assignment marks nothing; on
			// later calls it may mark the field, and TrackModified then clears it.
			Value = mRawValue;
			TrackModified();
		}
	}

	public abstract class LabeledCheckBox<TValue> : LabeledControl<CheckBox, TValue>
	{
		protected LabeledCheckBox(Control parent, string prompt)
			: base(parent, prompt)
		{
		}

		protected override void InitControls()
		{
			base.InitControls();
			AttachedControl.CheckStateChanged += (sender, e) => MarkModified();
		}
	}

	public abstract class LabeledComboBox<TValue> : LabeledControl<ComboBox, TValue>
	{
		protected LabeledComboBox(Control parent, string prompt)
			: base(parent, prompt)
		{
		}

		protected override void InitControls()
		{
			base.InitControls();
			AttachedControl.SelectedIndexChanged += (sender, e) => MarkModified();
			AttachedControl.TextChanged += (sender, e) => MarkModified();
		}
	}

	public abstract class LabeledTextBox<TValue> : LabeledControl<TextBox, TValue>
	{
		protected LabeledTextBox(Control parent, string prompt)
			: base(parent, prompt)
		{
		}

		protected override void InitControls()
		{
			base.InitControls();
			AttachedControl.TextChanged += (sender, e) => MarkModified();
		}
	}
}
