/*
 * Snapshot of a control's descendants taken at construction: direct children first, then, when
 * recursing (the default), each child's descendants in turn. Later changes to the control tree are
 * not reflected.
 */
using System.Collections;
using System.Windows.Forms;

namespace Rallevex.WinForms
{
	public class SubControlsEnum : System.Collections.IEnumerable
	{
		public SubControlsEnum(Control parentControl) : this(parentControl, true)
		{
		}
		ArrayList m_controlList = new ArrayList();
		public SubControlsEnum(Control parentControl, bool recurse)
		{
			AddSubControls(parentControl, m_controlList, recurse);
		}
		private void AddSubControls(Control con, ArrayList conList, bool recurse)
		{
			conList.AddRange(con.Controls);
			if (recurse)
			{
				for (int i = 0; i < con.Controls.Count; i++)
					AddSubControls(con.Controls[i],conList, recurse);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_controlList.GetEnumerator();
		}
	}
}
