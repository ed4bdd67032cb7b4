/*
 * Tracks how often names are used and sorts lists by that usage, keeping at most 50 names. A
 * dictionary maps each name to its record, and a linked list keeps the records most-recently-hit
 * first, so when a new name arrives at capacity the last node is evicted. Save writes the list as
 * name=hits lines and Load reads them back through IniFileReader; both clear the Dirty flag that
 * Hit sets. Each member that touches the records locks the dictionary.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using Rallevex.Utils.IO;

	public class SmartOrder
	{
		public void Sort<T>(IList<T> list, Func<T, string> func)
		{
			lock (this.StatHash)
			{
				// Subtracts x's hits from y's so higher counts sort first; names never hit get
				// Empty's zero, e.g. counts 5, 0 and 2 order as 5, 2, 0.
				list.EDefinitizedSort((T x, T y) => CollectionExtensions.Get<string, OrderRecord>(this.StatHash, func(y), OrderRecord.Empty).Hits - CollectionExtensions.Get<string, OrderRecord>(this.StatHash, func(x), OrderRecord.Empty).Hits);
			}
		}

		public void Hit(string item)
		{
			// Empty names are ignored and leave the dirty flag untouched.
			if (item.Length == 0)
			{
				return;
			}
			lock (this.StatHash)
			{
				OrderRecord orderRecord;
				if (this.StatHash.TryGetValue(item, out orderRecord))
				{
					OrderRecord orderRecord2 = orderRecord;
					int hits = orderRecord2.Hits;
					orderRecord2.Hits = hits + 1;
					// Linear scan for the record's node, which then moves to the front as the most
					// recent.
					for (LinkedListNode<OrderRecord> linkedListNode = this.Records.First; linkedListNode != null; linkedListNode = linkedListNode.Next)
					{
						if (linkedListNode.Value.Name == item)
						{
							if (linkedListNode.Previous != null)
							{
								this.Records.Remove(linkedListNode);
								this.Records.AddFirst(linkedListNode);
							}
							break;
						}
					}
				}
				else
				{
					// At 50 names the least recently hit one is dropped first, so the count stays
					// at 50.
					if (this.StatHash.Count >= 50)
					{
						this.RemoveOldest();
					}
					this.Records.AddFirst(this.StatHash.EAdd(item, new OrderRecord(item, 1)));
				}
				this.MarkDirty();
			}
		}

		private void RemoveOldest()
		{
			this.StatHash.Remove(this.Records.Last.Value.Name);
			this.Records.RemoveLast();
		}

		public bool Dirty
		{
			get
			{
				return this.mDirty;
			}
		}

		private void MarkDirty()
		{
			this.mDirty = true;
		}

		private void ResetDirty()
		{
			this.mDirty = false;
		}

		public string Save()
		{
			StringBuilder stringBuilder = new StringBuilder();
			lock (this.StatHash)
			{
				for (LinkedListNode<OrderRecord> linkedListNode = this.Records.First; linkedListNode != null; linkedListNode = linkedListNode.Next)
				{
					stringBuilder.Append(linkedListNode.Value.Name);
					stringBuilder.Append('=');
					stringBuilder.Append(linkedListNode.Value.Hits);
					stringBuilder.Append('\n');
				}
				this.ResetDirty();
			}
			return stringBuilder.ToString();
		}

		public void Load(string txt)
		{
			lock (this.StatHash)
			{
				// Records are cleared before parsing, so a failure part way through leaves only
				// the entries read so far.
				this.StatHash.Clear();
				this.Records.Clear();
				using (IniFileReader iniFileReader = new IniFileReader(new StringReader(txt)))
				{
					foreach (KeyValuePair<string, string> keyValue in iniFileReader.ReadPairs())
					{
						// int.Parse throws on a non-numeric count, and Add throws on a repeated
						// name.
						OrderRecord orderRecord = new OrderRecord(keyValue.Key, int.Parse(keyValue.Value));
						this.StatHash.Add(orderRecord.Name, orderRecord);
						// Appending keeps the saved most-recent-first order.
						this.Records.AddLast(orderRecord);
					}
				}
				this.ResetDirty();
			}
		}

		private const int MaxItems = 50;

		private readonly IDictionary<string, OrderRecord> StatHash = new Dictionary<string, OrderRecord>();

		private readonly LinkedList<OrderRecord> Records = new LinkedList<OrderRecord>();

		private bool mDirty;
	}
}
