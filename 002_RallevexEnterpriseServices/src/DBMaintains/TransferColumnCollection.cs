/*
 * A keyed list of transfer columns, looked up by their Column name; adding a duplicate name
 * throws.
 */
using System.Collections.ObjectModel;

namespace Rallevex.EnterpriseServices.DBMaintains
{
	public class TransferColumnCollection : KeyedCollection<string, TransferColumn>
	{
		protected override string GetKeyForItem(TransferColumn item)
		{
			return item.Column;
		}
	}
}
