/*
 * Event arguments that carry a data row to validate, with an empty message, and an InValid flag
 * that starts false and can be set by handlers.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Rallevex.EnterpriseServices.DBMaintains
{
	public class ValidingDataRowEventArgs : InvalidDataRowEventArgs
	{
		private bool m_inValid;

		public ValidingDataRowEventArgs(OrderedDictionary dataRow) : base(dataRow, string.Empty)
		{
		}

		public bool InValid
		{
			get { return m_inValid; }
			set { m_inValid = value; }
		}
	}
}
