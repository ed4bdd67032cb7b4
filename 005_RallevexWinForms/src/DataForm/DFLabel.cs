/*
 * Label tied to a data-form field that shows the field's Prompt as its text; assigning null keeps
 * the previous text.
 */
using System.Windows.Forms;
using Rallevex.EnterpriseServices.DataForm;

namespace Rallevex.WinForms.DataForm
{
	/// <summary>
	/// 标签基类
	/// </summary>
	/// <see cref="IDFSensitive"/>
	public class DFLabel : Label, IDFSensitive
	{
		private IDFField mDFField;
		#region IDFSensitive 成员

		public IDFField DFField
		{
			get { return mDFField; }
			set 
			{
				mDFField = value;
				if (value != null)
					Text = mDFField.Prompt; 
			}
		}
		#endregion
	}
}
