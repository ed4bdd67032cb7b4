/*
 * Mutable name and hit-count pair ranked by SmartOrder; Empty supplies zero hits for unknown
 * names.
 */
namespace Rallevex.Utils.Collections
{
	internal sealed class OrderRecord
	{
		public OrderRecord(string name, int hits)
		{
			this.Name = name;
			this.Hits = hits;
		}

		public static readonly OrderRecord Empty = new OrderRecord(string.Empty, 0);

		public string Name;

		public int Hits;
	}
}
