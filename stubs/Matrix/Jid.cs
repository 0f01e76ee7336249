// Stand-in for the MatriX XMPP library (not the real SDK): an XMPP address "user@server/resource".
namespace Matrix
{
	public class Jid
	{
		private readonly string value;

		public Jid(string jid)
		{
			value = jid ?? "";
			int at = value.IndexOf('@');
			int slash = value.IndexOf('/');
			if (at >= 0 && (slash < 0 || at < slash))
			{
				User = value.Substring(0, at);
			}
		}

		/// <summary>The part before '@', or null when there is none.</summary>
		public string User { get; private set; }

		public static implicit operator Jid(string jid)
		{
			return jid == null ? null : new Jid(jid);
		}

		public override string ToString()
		{
			return value;
		}
	}
}
