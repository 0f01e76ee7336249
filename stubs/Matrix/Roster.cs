// Stand-in for the MatriX XMPP library (not the real SDK): roster items as the server reports them.
namespace Matrix.Xmpp.Roster
{
	public enum Ask
	{
		None,
		Subscribe
	}

	public class RosterItem
	{
		public Jid Jid { get; set; }
		public Ask Ask { get; set; }
	}

	public class RosterEventArgs : Matrix.EventArgs
	{
		public RosterEventArgs(RosterItem item)
		{
			RosterItem = item;
		}

		public RosterItem RosterItem { get; private set; }
	}
}
