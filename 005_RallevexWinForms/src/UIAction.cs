/*
 * IUIAction built from delegates: Text is fixed, while Enabled calls its function on every read,
 * which ActionButton does on each idle cycle.
 */
namespace Rallevex.WinForms
{
	public class UIAction : IUIAction
	{
		public delegate bool GetEnabledFunc();
		public delegate void ExecuteFunc();

		string mText;
		GetEnabledFunc mGetEnabledFunc;
		ExecuteFunc mExecFunc;

		public UIAction(string text, GetEnabledFunc enabledFunc, ExecuteFunc execFunc)
		{
			mText = text;
			mGetEnabledFunc = enabledFunc;
			mExecFunc = execFunc;
		}

		public string Text
		{ get { return mText; } }

		public bool Enabled
		{ get { return mGetEnabledFunc(); } }

		public void Execute()
		{ mExecFunc(); }
	}
}
