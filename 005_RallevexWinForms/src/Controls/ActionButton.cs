/*
 * Button bound to an IUIAction: the caption is read once at construction, Enabled is re-read on
 * every Application.Idle, and a click raises Click before running the action.
 */
using System;
using System.Windows.Forms;
namespace Rallevex.WinForms.Controls
{
	public class ActionButton : Button
	{
		readonly IUIAction mAction;

		public ActionButton(IUIAction action)
		{
			mAction = action;
			Text = mAction.Text;
			Application.Idle += new EventHandler(Application_Idle);
		}

		void Application_Idle(object sender, EventArgs e)
		{
			Enabled = mAction.Enabled;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Removing the static Idle subscription lets the disposed button be collected.
			Application.Idle -= new EventHandler(Application_Idle);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			mAction.Execute();
		}
	}
}
