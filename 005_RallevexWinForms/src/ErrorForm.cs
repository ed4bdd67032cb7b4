/*
 * Shows errors in a modal message box. An ApplicationException yields the message of each
 * exception in its inner chain, one per line. Any other exception is shown through ToString, which
 * includes its type and stack trace.
 */
using System;
using System.Windows.Forms;
using System.Text;

namespace Rallevex.WinForms
{
	internal static class ErrorForm
	{
		public static void DoShow(string message)
		{
			MessageBox.Show(message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private static String JoinExceptionMessages(Exception e)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(e.Message);
			while (e.InnerException != null)
			{
				e = e.InnerException;
				builder.AppendLine(e.Message);
			}
			return builder.ToString();
		}
		public static void DoShow(Exception e)
		{
			if (e is ApplicationException)
				DoShow(JoinExceptionMessages(e));
			else
				DoShow(e.ToString());
		}
	}
}
