// Stand-in for the MatriX XMPP library (not the real SDK): roster, presence, room and discovery requests over XmppClient's line protocol.
using System;

namespace Matrix.Xmpp.Client
{
	public class RosterManager
	{
		private readonly XmppClient client;

		public RosterManager(XmppClient client)
		{
			this.client = client;
		}

		public void Add(Jid jid, string name)
		{
			client.SendLine("ROSTER-ADD", jid.ToString(), name);
		}

		public void Remove(Jid jid)
		{
			client.SendLine("ROSTER-REMOVE", jid.ToString());
		}
	}

	public class PresenceManager
	{
		private readonly XmppClient client;

		public PresenceManager(XmppClient client)
		{
			this.client = client;
		}

		public void Subscribe(Jid jid)
		{
			client.SendLine("SUB", jid.ToString());
		}

		/// <summary>The request text and nickname are not passed on.</summary>
		public void Subscribe(Jid jid, string message, string nickname)
		{
			Subscribe(jid);
		}

		public void Unsubscribe(Jid jid)
		{
			client.SendLine("UNSUB", jid.ToString());
		}

		public void ApproveSubscriptionRequest(Jid jid)
		{
			client.SendLine("APPROVE", jid.ToString());
		}

		public void DenySubscriptionRequest(Jid jid)
		{
			client.SendLine("DENY", jid.ToString());
		}
	}

	public class MucManager
	{
		private readonly XmppClient client;

		public MucManager(XmppClient client)
		{
			this.client = client;
		}

		/// <summary>With history the room's stored messages are sent after the occupants' presences.</summary>
		public void EnterRoom(Jid room, string nickname, bool history)
		{
			client.SendLine("JOIN", room.ToString(), nickname, history ? "1" : "0");
		}

		public void ExitRoom(Jid room, string nickname)
		{
			client.SendLine("EXIT", room.ToString(), nickname);
		}

		/// <summary>Accepts the default configuration for a room this client has just created.</summary>
		public void RequestInstantRoom(Jid room)
		{
			client.SendLine("INSTANT", room.ToString());
		}
	}

	public class DiscoManager
	{
		private readonly XmppClient client;

		public event EventHandler<DiscoIqEventArgs> OnDiscoItemsResult;

		public DiscoManager(XmppClient client)
		{
			this.client = client;
			client.DiscoItemsReceived += HandleItems;
		}

		public void DiscoverItems(Jid jid)
		{
			client.SendLine("DISCO", jid.ToString());
		}

		private void HandleItems(object sender, DiscoIqEventArgs e)
		{
			if (OnDiscoItemsResult != null)
			{
				OnDiscoItemsResult(this, e);
			}
		}
	}
}
