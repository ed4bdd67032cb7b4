/*
 * Shows an exception to the user by passing it to ErrorForm.DoShow.
 */
using System;

namespace Rallevex.WinForms
{
	public static class WinFormUtil
	{
		public static void ShowError(Exception e)
		{
			ErrorForm.DoShow(e);
		}
	}
}
