// Stand-in for the MatriX XMPP library (not the real SDK): the items a service discovery query returns.
using System.Collections.Generic;

namespace Matrix.Xmpp.Disco
{
	public class Item
	{
		public Jid Jid { get; set; }
	}

	public class Items
	{
		private readonly List<Item> items = new List<Item>();

		internal void Add(Item item)
		{
			items.Add(item);
		}

		public Item[] GetItems()
		{
			return items.ToArray();
		}
	}
}
