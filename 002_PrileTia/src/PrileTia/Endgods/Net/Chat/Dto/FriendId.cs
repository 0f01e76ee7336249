/*
 * Roster entry passed to the roster item callback: a numeric ID and a pending-request flag.
 */
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Net.Chat.Dto
{
	public class FriendId
	{
		public FriendId(){}
		public long UId {
			get;
			set;
		}
		public bool IsPendingFriend {
			get;
			set;
		}
	}
}
