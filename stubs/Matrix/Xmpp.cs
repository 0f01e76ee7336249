// Stand-in for the MatriX XMPP library (not the real SDK): the message and presence kinds.
namespace Matrix.Xmpp
{
	public enum MessageType
	{
		Chat,
		GroupChat,
		Headline
	}

	public enum PresenceType
	{
		Available,
		Subscribe,
		Subscribed,
		Unsubscribe,
		Unsubscribed,
		Unavailable,
		Probe,
		Error,
		Invisible
	}
}
