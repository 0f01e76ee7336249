// Stand-in for the MatriX XMPP library (not the real SDK): the plain event argument types of XmppClient.
namespace Matrix
{
	public class EventArgs : System.EventArgs
	{
	}

	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs(System.Exception exception)
		{
			Exception = exception;
		}

		public System.Exception Exception { get; private set; }
	}

	public class TextEventArgs : EventArgs
	{
	}
}
