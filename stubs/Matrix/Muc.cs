// Stand-in for the MatriX XMPP library (not the real SDK): the multi-user-chat part of a room presence.
using System.Collections.Generic;

namespace Matrix.Xmpp.Muc
{
	public enum StatusCode
	{
		RoomHasBeenCreated = 201
	}
}

namespace Matrix.Xmpp.Muc.User
{
	/// <summary>The room details of a presence that comes from a room occupant.</summary>
	public class X
	{
		private readonly List<int> statuses;

		internal X(List<int> statuses)
		{
			this.statuses = statuses;
		}

		public bool HasStatus(Matrix.Xmpp.Muc.StatusCode code)
		{
			return statuses.Contains((int)code);
		}
	}
}
