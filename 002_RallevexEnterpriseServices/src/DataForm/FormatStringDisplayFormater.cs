/*
 * Turns a field value into display text with a composite format string, or with ToString when no
 * format is set.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm
{
	internal sealed class FormatStringDisplayFormater: IDFDisplayFormater
	{
		public FormatStringDisplayFormater(string format)
		{
		    // A null or empty format leaves mFormat null.
		    if (!string.IsNullOrEmpty(format)) mFormat = format;
		}

		private readonly string mFormat;


		public string Format
		{
			get { return mFormat; }
		}


		#region IDFDisplayFormater 成员

		public string ToDisplay(object fieldValue)
		{
			PCheck.IsNotNull(fieldValue, "Internal error: 1472bbc8-b5ea-4664-b200-1768e9c2b301");
			// With format "[{0}]" and value 5, the result is "[5]".
			if (mFormat==null) return fieldValue.ToString();
		    else return string.Format(mFormat, fieldValue);
		}

		#endregion

	}
}
