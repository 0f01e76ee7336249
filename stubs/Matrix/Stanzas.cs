// Stand-in for the MatriX XMPP library (not the real SDK): messages, presences and the event arguments that carry them.
using Matrix.Xmpp.Disco;

namespace Matrix.Xmpp.Client
{
	public class Message
	{
		public MessageType Type { get; set; }
		public Jid To { get; set; }
		public Jid From { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		/// <summary>Set when the server hands on a stored message (offline message, room history).</summary>
		public Matrix.Xmpp.Delay.Delay XDelay { get; set; }
	}

	public class Presence
	{
		public PresenceType Type { get; set; }
		public Jid From { get; set; }
		/// <summary>Set when the presence comes from a room occupant.</summary>
		public Matrix.Xmpp.Muc.User.X MucUser { get; set; }
	}

	public class MessageEventArgs : Matrix.EventArgs
	{
		public MessageEventArgs(Message message)
		{
			Message = message;
		}

		public Message Message { get; private set; }
	}

	public class PresenceEventArgs : Matrix.EventArgs
	{
		public PresenceEventArgs(Presence presence)
		{
			Presence = presence;
		}

		public Presence Presence { get; private set; }
	}

	/// <summary>Raised for a refused request (here: a refused registration).</summary>
	public class IqEventArgs : Matrix.EventArgs
	{
	}

	public class DiscoIqEventArgs : Matrix.EventArgs
	{
		public DiscoIqEventArgs(Items items)
		{
			Items = items;
		}

		public Items Items { get; private set; }
	}
}
