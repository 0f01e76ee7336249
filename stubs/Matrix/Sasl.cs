// Stand-in for the MatriX XMPP library (not the real SDK): why a login was refused.
namespace Matrix.Xmpp.Sasl
{
	public enum FailureCondition
	{
		InvalidUsername,
		NotAuthorized
	}

	public class Failure
	{
		public FailureCondition Condition { get; set; }
	}

	public class SaslEventArgs : Matrix.EventArgs
	{
		public SaslEventArgs(Failure failure)
		{
			Failure = failure;
		}

		public Failure Failure { get; private set; }
	}
}
