/*
 * Serial-number entry made of one TextBox per dash-separated segment of Format, laid out in a row
 * with a dash painted in each gap. Setting Format rebuilds the boxes, sizing each by measured text
 * width and limiting its length to its segment. Text joins or splits the box contents on dashes.
 * Keystrokes outside CharSet are dropped, and focus jumps to the next box when one fills. Font
 * changes re-measure and relayout.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Rallevex.WinForms.Controls
{
	public class SerialInputBox : Control
	{
		private int m_gap;
		private readonly StringFormat m_gapStringFormat;

		private String m_format = string.Empty;
		private int[] m_serialLen = new int[0];
		private int[] m_subLen = new int[0];
		string m_charset = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		private CharacterCasing m_casing = CharacterCasing.Upper;

		/// <summary>
		/// Initializes a new instance of the <see cref="SerialInputBox"/> class.
		/// </summary>
		public SerialInputBox()
		{
			// The gap must be measured before Format is set, because the Format setter lays out
			// the boxes using m_gap.
			m_gap = GetGap();
			Format = "xxxxx-xxxxx-xxx-xxx";

			m_gapStringFormat = new StringFormat();
			m_gapStringFormat.Alignment = StringAlignment.Center;
			m_gapStringFormat.LineAlignment = StringAlignment.Center;
			m_gapStringFormat.Trimming = StringTrimming.None;

			SetStyle(ControlStyles.FixedWidth | ControlStyles.FixedHeight, true);
		}

		/// <summary>
		/// 输入序号格式，以 - 作为分隔符
		/// </summary>
		public string Format
		{
			set
			{
				if (String.IsNullOrEmpty(value))
					throw new ArgumentException("值不能为空");

				m_format = value;
				// Example: "xxxxx-xxxxx-xxx-xxx" splits into four segments of lengths 5, 5, 3 and
				// 3, giving four boxes and three dashes.
				string[] parsed = ParseSerial(value);
				m_serialLen = new int[parsed.Length];
				for (int i = 0; i < m_serialLen.Length; ++i)
					m_serialLen[i] = parsed[i].Length;

				m_subLen = GetSubWidths();

				Controls.Clear();
				for (int j = 0; j < m_serialLen.Length; ++j)
				{
					TextBox tb = CreateTextBox(j);
					Controls.Add(tb);
				}

				ReArrageControls();
			}
			get
			{
				return m_format;
			}
		}

		public string CharSet
		{
			get { return m_charset; }
			set { m_charset = value; }
		}

		public override string Text
		{
			get
			{
				string[] segs = new string[Controls.Count];
				for (int i = 0; i < segs.Length; ++i)
					segs[i] = Controls[i].Text;
				return string.Join("-", segs);
			}

			set
			{
				String[] segs;
				// An empty string clears every box; otherwise the segments fill boxes from the
				// left.
				if (value.Length != 0)
				{
					segs = ParseSerial(value);
				}
				else
				{
					segs = new string[m_serialLen.Length];
					for (int i = 0; i < segs.Length; ++i)
						segs[i] = string.Empty;
				}

				// Boxes are cleared first so a value with fewer segments leaves the remaining
				// boxes empty.
				for (int i = 0; i < Controls.Count; ++i)
					Controls[i].Text = string.Empty;

				for (int i = 0; i < segs.Length; ++i)
					Controls[i].Text = segs[i];
			}
		}

		public CharacterCasing CharacterCasing
		{
			get { return m_casing; }
			set
			{
				m_casing = value;
				foreach (TextBox textBox in this.Controls)
					textBox.CharacterCasing = value;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			// Controls.Count - 1 dashes, one centred in the m_gap-wide strip to the right of each
			// box but the last.
			for (int i = 0; i < Controls.Count - 1; ++i)
			{
				RectangleF rect = new RectangleF(Controls[i].Bounds.Right,
					0, m_gap, Height);
				graphics.DrawString("-", Font, Brushes.Black,
					rect, m_gapStringFormat);
			}
			base.OnPaint(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			if (Controls.Count > 0)
			{
				m_gap = GetGap();
				m_subLen = GetSubWidths();
				for (int i = 0; i < m_subLen.Length; ++i)
					Controls[i].Width = m_subLen[i];
				ReArrageControls();
			}
		}

		private static string[] ParseSerial(string serial)
		{
			return serial.Split('-');
		}

		private TextBox CreateTextBox(int index)
		{
			TextBox textbox = new TextBox();
			textbox.Width = m_subLen[index];
			textbox.MaxLength = m_serialLen[index];
			textbox.CharacterCasing = m_casing;
			textbox.ImeMode = ImeMode.Disable;

			textbox.KeyPress += OnTextBoxKeyPress;
			textbox.Click += OnTextBoxFocused;
			textbox.GotFocus += OnTextBoxFocused;

			return textbox;
		}

		private int GetGap()
		{
			using (Graphics graphics = CreateGraphics())
				return GetTextDrawWidth("-", graphics) + 2;
		}

		private int GetTextDrawWidth(string s, Graphics g)
		{
			return (int)g.MeasureString(s, Font).Width;
		}

		private int[] GetSubWidths()
		{
			using (Graphics graphics = CreateGraphics())
			{
				int[] subWidths = new int[m_serialLen.Length];
				for (int i = 0; i < m_serialLen.Length; ++i)
				{
					// Width is that of a run of '1' characters as long as the segment, plus 4
					// pixels; a segment of length 5 measures "11111".
					subWidths[i] = GetTextDrawWidth(new String('1', m_serialLen[i]), graphics) + 4;
				}
				return subWidths;
			}
		}

		/// <summary>
		/// 根据子控件的宽度调整整体宽度和各个子控件的位置
		/// </summary>
		private void ReArrageControls()
		{
			if (Controls.Count > 0)
			{
				int rightMost = 0;

				for (int i = 0; i < m_subLen.Length; ++i)
				{
					Controls[i].Left = rightMost;
					Controls[i].Top = 0;

					rightMost += Controls[i].Width;
					// Example: widths 40, 40, 25, 25 with a gap of 8 place the boxes at 0, 48, 96
					// and 129.
					rightMost += m_gap;
				}

				ClientSize = new Size(Controls[Controls.Count - 1].Bounds.Right,
					Controls[0].Height);
				Invalidate();
			}
		}

		private static void OnTextBoxFocused(object sender, EventArgs e)
		{
			TextBox box = (TextBox)sender;
			box.SelectAll();
		}

		public void Copy()
		{
			// Passing true keeps the text on the clipboard after the application exits.
			Clipboard.SetDataObject(Text, true);
		}

		public void Paste()
		{
			IDataObject iData = Clipboard.GetDataObject();
			string[] formats = iData.GetFormats();
			// Only text clipboard data is used, and a failing Text assignment is ignored.
			if (Array.IndexOf(formats, DataFormats.Text) != -1)
				try { Text = (string)iData.GetData(DataFormats.Text); }
				catch { }
		}

		private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			TextBox box = (TextBox)sender;
			int index = Controls.IndexOf(box);
			// Character 8 is backspace, always let through; both letter cases pass the filter and
			// the box's CharacterCasing then converts them.
			if (m_charset.IndexOf(e.KeyChar) == -1 && e.KeyChar != 8)
			{
				e.Handled = true;
				return;
			}

			// The check runs before the key is inserted: in a 5-character segment holding 4
			// characters, the fifth keystroke moves focus to the next box, whose text
			// OnTextBoxFocused then selects.
			if (index < Controls.Count - 1 && box.Text.Length == m_serialLen[index] - 1
				&& e.KeyChar != 8)
				Controls[index + 1].Select();
		}
	}
}
