// Stand-in for the MatriX XMPP library (not the real SDK): the stamp on a stored (offline or room history) message.
using System;

namespace Matrix.Xmpp.Delay
{
	public class Delay
	{
		public DateTime Stamp { get; set; }
	}
}
