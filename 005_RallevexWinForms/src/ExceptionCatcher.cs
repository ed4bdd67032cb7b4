/*
 * Wraps an action so UI event handlers can run it. The event args and sender are stored in the
 * UISpace as "_e" and "_sender" for the duration of the call, a disabled ICommand is skipped, and
 * any exception goes to WinFormUtil.ShowError instead of escaping the handler.
 */
using System;
using System.Windows.Forms;

namespace Rallevex.WinForms
{
	/// <summary>
	/// 捕获处理UI操作事件中的致命错误
	/// </summary>
	public sealed class ExceptionCatcher
	{
		private readonly IGuiAction mAction;
		private readonly UISpace mSpace;

		public ExceptionCatcher(IGuiAction action, UISpace space)
		{
			mAction = action;
			mSpace = space;
		}

		public void UIExecute(object sender, EventArgs e)
		{
			mSpace["_e"] = e;
			mSpace["_sender"] = sender;
			Execute();
		}

		public void Execute()
		{
			try
			{
				ICommand cmd = mAction as ICommand;
				if (cmd != null && !cmd.GetEnabled(mSpace))
				{
					return;
				}
				mAction.Execute(mSpace);
			}
			catch (Exception e)
			{
				WinFormUtil.ShowError(e);
			}
			finally
			{
				mSpace.Remove("_e");
				mSpace.Remove("_sender");
			}
		}
	}
}
