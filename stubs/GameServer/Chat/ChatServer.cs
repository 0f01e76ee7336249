// Stand-in for the game's XMPP chat server (not the real server): the other end of the Matrix stand-in's line protocol
// (see stubs/Matrix/XmppClient.cs for the commands). Accounts, rosters, subscriptions, stored messages and rooms live in
// memory. Rooms stay (with their last messages as history) after their last occupant leaves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Matrix.Xmpp.Client;

namespace GameServer.Chat
{
	public class ChatServer
	{
		private const int HistorySize = 20;

		private readonly object sync = new object();
		private readonly IPAddress address;
		private readonly int requestedPort;
		private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		private readonly Dictionary<string, Session> online = new Dictionary<string, Session>();
		private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
		private readonly List<Session> sessions = new List<Session>();
		private TcpListener listener;

		/// <param name="host">The address to listen on (from the server's settings, 127.0.0.1).</param>
		/// <param name="port">The port, or 0 for any free port (see Port after Start).</param>
		public ChatServer(string host, int port)
		{
			address = IPAddress.Parse(host);
			requestedPort = port;
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		public void Start()
		{
			listener = new TcpListener(address, requestedPort);
			listener.Start();
			Thread accept = new Thread(AcceptLoop);
			accept.IsBackground = true;
			accept.Name = "ChatServer accept";
			accept.Start();
		}

		public void Stop()
		{
			listener.Stop();
			lock (sync)
			{
				foreach (Session s in sessions.ToArray())
				{
					s.Tcp.Close();
				}
			}
		}

		/// <summary>Creates the chat account or changes its password (for the account server, which hands out the passwords).</summary>
		public void SetAccount(string user, string password)
		{
			lock (sync)
			{
				Account account;
				if (!accounts.TryGetValue(user, out account))
				{
					account = new Account();
					accounts[user] = account;
				}
				account.Password = password;
			}
		}

		#region Model
		private class Account
		{
			public string Password;
			/// <summary>Contacts by bare jid.</summary>
			public Dictionary<string, RosterItem> Roster = new Dictionary<string, RosterItem>();
			/// <summary>Bare jids whose subscription request waits for an answer.</summary>
			public List<string> PendingIn = new List<string>();
			/// <summary>Lines kept while the user was away, sent after the next initial presence.</summary>
			public List<string> Stored = new List<string>();
		}

		private class RosterItem
		{
			public string Name;
			/// <summary>We see the contact's presence.</summary>
			public bool To;
			/// <summary>The contact sees our presence.</summary>
			public bool From;
			public bool Ask;
		}

		private class Session
		{
			public TcpClient Tcp;
			public StreamWriter Writer;
			public string User;
			public Account Account;
			public string Bare;
			public string Full;
			public bool Available;
			public bool Closed;
		}

		private class Room
		{
			public Dictionary<string, Session> Occupants = new Dictionary<string, Session>();
			public List<string[]> History = new List<string[]>();
		}
		#endregion Model

		#region Sessions
		private void AcceptLoop()
		{
			while (true)
			{
				TcpClient tcp;
				try
				{
					tcp = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				Session session = new Session();
				session.Tcp = tcp;
				session.Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false));
				lock (sync)
				{
					sessions.Add(session);
				}
				Thread reader = new Thread(delegate () { ReadLoop(session); });
				reader.IsBackground = true;
				reader.Name = "ChatServer session";
				reader.Start();
			}
		}

		private void ReadLoop(Session session)
		{
			try
			{
				StreamReader reader = new StreamReader(session.Tcp.GetStream(), new UTF8Encoding(false));
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string[] f = Wire.Decode(line);
					if (f.Length == 0)
					{
						continue;
					}
					lock (sync)
					{
						if (session.Closed)
						{
							return;
						}
						if (f[0] == "BYE")
						{
							break;
						}
						Handle(session, f);
					}
				}
			}
			catch (Exception)
			{
				// A broken socket ends the session like BYE.
			}
			lock (sync)
			{
				End(session);
			}
		}

		private void End(Session session)
		{
			if (session.Closed)
			{
				return;
			}
			session.Closed = true;
			sessions.Remove(session);
			session.Tcp.Close();
			if (session.User == null)
			{
				return;
			}
			foreach (KeyValuePair<string, Room> room in rooms)
			{
				foreach (KeyValuePair<string, Session> occupant in room.Value.Occupants)
				{
					if (occupant.Value == session)
					{
						LeaveRoom(room.Key, room.Value, occupant.Key, false);
						break;
					}
				}
			}
			if (session.Available)
			{
				Broadcast(session, "unavailable");
			}
			Session current;
			if (online.TryGetValue(session.User, out current) && current == session)
			{
				online.Remove(session.User);
			}
		}

		private void Send(Session session, params string[] fields)
		{
			if (session.Closed)
			{
				return;
			}
			try
			{
				session.Writer.Write(Wire.Encode(fields) + "\n");
				session.Writer.Flush();
			}
			catch (Exception)
			{
				// The session's reader sees the broken socket and ends it.
			}
		}
		#endregion Sessions

		#region Commands
		private void Handle(Session s, string[] f)
		{
			string cmd = f[0];
			if (s.User == null && cmd != "LOGIN" && cmd != "REGFORM" && cmd != "REGISTER")
			{
				Send(s, "ERR", "not-authorized");
				return;
			}
			switch (cmd)
			{
			case "LOGIN":
				Login(s, Field(f, 1), Field(f, 2), Field(f, 3));
				break;
			case "REGFORM":
				Send(s, "REGFORM");
				break;
			case "REGISTER":
			{
				string user = Field(f, 1);
				string password = Field(f, 2);
				if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password) || user.IndexOf('@') >= 0 || user.IndexOf('/') >= 0)
				{
					Send(s, "REG-ERR", "not-acceptable");
				}
				else if (accounts.ContainsKey(user))
				{
					Send(s, "REG-ERR", "conflict");
				}
				else
				{
					Account account = new Account();
					account.Password = password;
					accounts[user] = account;
					Send(s, "REG-OK");
				}
				break;
			}
			case "ROSTER":
				Send(s, "ROSTER-START");
				foreach (KeyValuePair<string, RosterItem> item in s.Account.Roster)
				{
					// Each item reports only its jid and whether a request is waiting; the name
					// stored by ROSTER-ADD and the to/from subscription state are never sent,
					// whereas an XMPP roster item carries its name and subscription.
					Send(s, "ROSTER-ITEM", item.Key, item.Value.Ask ? "subscribe" : "none");
				}
				Send(s, "ROSTER-END");
				break;
			case "ROSTER-ADD":
			{
				string jid = Bare(Field(f, 1));
				RosterItem item = Item(s.Account, jid);
				item.Name = Field(f, 2);
				Push(s.User, jid, item);
				break;
			}
			case "ROSTER-REMOVE":
				RosterRemove(s, Bare(Field(f, 1)));
				break;
			case "PRES":
				if (Field(f, 1) == "unavailable")
				{
					s.Available = false;
					Broadcast(s, "unavailable");
				}
				else
				{
					Available(s);
				}
				break;
			case "SUB":
				Subscribe(s, Bare(Field(f, 1)));
				break;
			case "UNSUB":
				Unsubscribe(s, Bare(Field(f, 1)));
				break;
			case "APPROVE":
				Approve(s, Bare(Field(f, 1)));
				break;
			case "DENY":
				Deny(s, Bare(Field(f, 1)));
				break;
			case "MSG":
				Message(s, Field(f, 1), Field(f, 2), Field(f, 3), Field(f, 4));
				break;
			case "JOIN":
				Join(s, Bare(Field(f, 1)), Field(f, 2), Field(f, 3) == "1");
				break;
			case "EXIT":
			{
				string roomJid = Bare(Field(f, 1));
				Room room;
				string nick = Field(f, 2);
				Session occupant;
				if (rooms.TryGetValue(roomJid, out room) && nick != null && room.Occupants.TryGetValue(nick, out occupant) && occupant == s)
				{
					LeaveRoom(roomJid, room, nick, true);
				}
				break;
			}
			case "INSTANT":
				// Rooms need no configuration here: the default one is already in force.
				break;
			case "DISCO":
			{
				string jid = Field(f, 1) ?? "";
				List<string> reply = new List<string>();
				reply.Add("DISCO-ITEMS");
				reply.Add(jid);
				if (jid.IndexOf('@') < 0)
				{
					foreach (string roomJid in rooms.Keys)
					{
						if (roomJid.Substring(roomJid.IndexOf('@') + 1) == jid)
						{
							reply.Add(roomJid);
						}
					}
				}
				Send(s, reply.ToArray());
				break;
			}
			default:
				Send(s, "ERR", "unknown-command");
				break;
			}
		}

		private void Login(Session s, string user, string password, string domain)
		{
			Account account;
			if (user == null || !accounts.TryGetValue(user, out account))
			{
				Send(s, "AUTH-ERR", "invalid-username");
				return;
			}
			if (account.Password != password)
			{
				Send(s, "AUTH-ERR", "not-authorized");
				return;
			}
			Session old;
			if (online.TryGetValue(user, out old) && old != s)
			{
				Send(old, "BYE");
				End(old);
			}
			s.User = user;
			s.Account = account;
			s.Bare = user + "@" + domain;
			// Every session gets the same resource, so an account has at most one session and the
			// check above ends the earlier one on a second login; XMPP lets one account keep
			// several sessions under distinct resources.
			s.Full = s.Bare + "/game";
			online[user] = s;
			Send(s, "LOGIN-OK", s.Full);
		}

		/// <summary>The first available presence also brings the contacts' presences and what waited for the user.</summary>
		private void Available(Session s)
		{
			bool initial = !s.Available;
			s.Available = true;
			Broadcast(s, "available");
			if (!initial)
			{
				return;
			}
			foreach (KeyValuePair<string, RosterItem> item in s.Account.Roster)
			{
				Session peer = Online(item.Key);
				if (item.Value.To && peer != null && peer.Available)
				{
					Send(s, "PRES", "available", peer.Full);
				}
			}
			foreach (string requester in s.Account.PendingIn)
			{
				Send(s, "PRES", "subscribe", requester);
			}
			foreach (string line in s.Account.Stored)
			{
				Send(s, Wire.Decode(line));
			}
			s.Account.Stored.Clear();
		}

		private void Subscribe(Session s, string jid)
		{
			RosterItem item = Item(s.Account, jid);
			if (item.To)
			{
				return;
			}
			item.Ask = true;
			Push(s.User, jid, item);
			Account peer = AccountOf(jid);
			if (peer == null)
			{
				return;
			}
			if (!peer.PendingIn.Contains(s.Bare))
			{
				peer.PendingIn.Add(s.Bare);
			}
			Session peerSession = Online(jid);
			if (peerSession != null && peerSession.Available)
			{
				Send(peerSession, "PRES", "subscribe", s.Bare);
			}
		}

		private void Unsubscribe(Session s, string jid)
		{
			RosterItem item;
			if (s.Account.Roster.TryGetValue(jid, out item))
			{
				item.To = false;
				item.Ask = false;
				Push(s.User, jid, item);
			}
			Account peer = AccountOf(jid);
			if (peer == null)
			{
				return;
			}
			peer.PendingIn.Remove(s.Bare);
			RosterItem peerItem;
			if (peer.Roster.TryGetValue(s.Bare, out peerItem))
			{
				peerItem.From = false;
				Push(UserOf(jid), s.Bare, peerItem);
			}
			Deliver(jid, "PRES", "unsubscribe", s.Bare);
			Session peerSession = Online(jid);
			if (peerSession != null && peerSession.Available)
			{
				Send(s, "PRES", "unavailable", peerSession.Full);
			}
		}

		private void Approve(Session s, string jid)
		{
			s.Account.PendingIn.Remove(jid);
			RosterItem item = Item(s.Account, jid);
			item.From = true;
			Push(s.User, jid, item);
			Account peer = AccountOf(jid);
			if (peer == null)
			{
				return;
			}
			RosterItem peerItem = Item(peer, s.Bare);
			peerItem.To = true;
			peerItem.Ask = false;
			Push(UserOf(jid), s.Bare, peerItem);
			Deliver(jid, "PRES", "subscribed", s.Bare);
			Session peerSession = Online(jid);
			if (s.Available && peerSession != null && peerSession.Available)
			{
				Send(peerSession, "PRES", "available", s.Full);
			}
		}

		private void Deny(Session s, string jid)
		{
			s.Account.PendingIn.Remove(jid);
			RosterItem item;
			if (s.Account.Roster.TryGetValue(jid, out item))
			{
				item.From = false;
				Push(s.User, jid, item);
			}
			Account peer = AccountOf(jid);
			if (peer == null)
			{
				return;
			}
			RosterItem peerItem;
			if (peer.Roster.TryGetValue(s.Bare, out peerItem))
			{
				peerItem.To = false;
				peerItem.Ask = false;
				Push(UserOf(jid), s.Bare, peerItem);
			}
			Deliver(jid, "PRES", "unsubscribed", s.Bare);
			Session peerSession = Online(jid);
			if (s.Available && peerSession != null && peerSession.Available)
			{
				Send(peerSession, "PRES", "unavailable", s.Full);
			}
		}

		/// <summary>Removing a contact ends the subscriptions both ways.</summary>
		private void RosterRemove(Session s, string jid)
		{
			RosterItem item;
			if (!s.Account.Roster.TryGetValue(jid, out item))
			{
				return;
			}
			s.Account.Roster.Remove(jid);
			s.Account.PendingIn.Remove(jid);
			Account peer = AccountOf(jid);
			if (peer == null)
			{
				return;
			}
			peer.PendingIn.Remove(s.Bare);
			RosterItem peerItem;
			if (peer.Roster.TryGetValue(s.Bare, out peerItem))
			{
				if (item.To || item.Ask)
				{
					peerItem.From = false;
					Deliver(jid, "PRES", "unsubscribe", s.Bare);
				}
				if (item.From)
				{
					peerItem.To = false;
					peerItem.Ask = false;
					Deliver(jid, "PRES", "unsubscribed", s.Bare);
					Session peerSession = Online(jid);
					if (s.Available && peerSession != null && peerSession.Available)
					{
						Send(peerSession, "PRES", "unavailable", s.Full);
					}
				}
				Push(UserOf(jid), s.Bare, peerItem);
			}
		}

		private void Message(Session s, string type, string to, string subject, string body)
		{
			if (to == null)
			{
				return;
			}
			if (type == "groupchat")
			{
				string roomJid = Bare(to);
				Room room;
				if (!rooms.TryGetValue(roomJid, out room))
				{
					return;
				}
				string nick = null;
				foreach (KeyValuePair<string, Session> occupant in room.Occupants)
				{
					if (occupant.Value == s)
					{
						nick = occupant.Key;
					}
				}
				// A groupchat message from someone who is not in the room is dropped without a
				// reply, where a MUC service returns an error to the sender.
				if (nick == null)
				{
					return;
				}
				string from = roomJid + "/" + nick;
				foreach (Session occupant in room.Occupants.Values)
				{
					Send(occupant, "MSG", "groupchat", from, subject, body, null);
				}
				room.History.Add(new string[] { "MSG", "groupchat", from, subject, body, Stamp() });
				if (room.History.Count > HistorySize)
				{
					room.History.RemoveAt(0);
				}
				return;
			}
			if (AccountOf(to) == null)
			{
				return;
			}
			Session peer = Online(to);
			if (peer != null && peer.Available)
			{
				Send(peer, "MSG", type, s.Full, subject, body, null);
			}
			else if (type == "chat")
			{
				AccountOf(to).Stored.Add(Wire.Encode("MSG", type, s.Full, subject, body, Stamp()));
			}
		}

		private void Join(Session s, string roomJid, string nick, bool history)
		{
			if (string.IsNullOrEmpty(nick) || roomJid.IndexOf('@') <= 0)
			{
				Send(s, "PRES", "error", roomJid + "/" + nick, "");
				return;
			}
			Room room;
			bool created = false;
			if (!rooms.TryGetValue(roomJid, out room))
			{
				room = new Room();
				rooms[roomJid] = room;
				created = true;
			}
			Session holder;
			if (room.Occupants.TryGetValue(nick, out holder) && holder != s)
			{
				// This reply, like the one for an empty nick or a bad room address, carries no
				// error condition, while a MUC service reports a nickname already in use as a
				// conflict.
				Send(s, "PRES", "error", roomJid + "/" + nick, "");
				return;
			}
			foreach (KeyValuePair<string, Session> occupant in new List<KeyValuePair<string, Session>>(room.Occupants))
			{
				if (occupant.Value == s)
				{
					room.Occupants.Remove(occupant.Key);
				}
			}
			foreach (KeyValuePair<string, Session> occupant in room.Occupants)
			{
				Send(s, "PRES", "available", roomJid + "/" + occupant.Key, "");
				Send(occupant.Value, "PRES", "available", roomJid + "/" + nick, "");
			}
			room.Occupants[nick] = s;
			Send(s, "PRES", "available", roomJid + "/" + nick, created ? "110,201" : "110");
			if (history)
			{
				foreach (string[] line in room.History)
				{
					Send(s, line);
				}
			}
		}

		private void LeaveRoom(string roomJid, Room room, string nick, bool tellLeaver)
		{
			Session leaver = room.Occupants[nick];
			room.Occupants.Remove(nick);
			foreach (Session occupant in room.Occupants.Values)
			{
				Send(occupant, "PRES", "unavailable", roomJid + "/" + nick, "");
			}
			if (tellLeaver)
			{
				Send(leaver, "PRES", "unavailable", roomJid + "/" + nick, "110");
			}
		}
		#endregion Commands

		#region Helpers
		/// <summary>Sends our presence to every contact that is subscribed to it.</summary>
		private void Broadcast(Session s, string type)
		{
			foreach (KeyValuePair<string, RosterItem> item in s.Account.Roster)
			{
				Session peer = Online(item.Key);
				if (item.Value.From && peer != null && peer.Available)
				{
					// Presence here is only its type: unlike XMPP presence it carries no show
					// value, status text or priority.
					Send(peer, "PRES", type, s.Full);
				}
			}
		}

		/// <summary>Sends to the user now, or keeps it for their next initial presence.</summary>
		private void Deliver(string jid, params string[] fields)
		{
			Session peer = Online(jid);
			if (peer != null && peer.Available)
			{
				Send(peer, fields);
			}
			else
			{
				AccountOf(jid).Stored.Add(Wire.Encode(fields));
			}
		}

		/// <summary>Tells the user's session (if any) that one of its roster items changed.</summary>
		private void Push(string user, string jid, RosterItem item)
		{
			Session session;
			if (online.TryGetValue(user, out session))
			{
				Send(session, "ROSTER-ITEM", jid, item.Ask ? "subscribe" : "none");
			}
		}

		private static RosterItem Item(Account account, string jid)
		{
			RosterItem item;
			if (!account.Roster.TryGetValue(jid, out item))
			{
				item = new RosterItem();
				account.Roster[jid] = item;
			}
			return item;
		}

		private Account AccountOf(string jid)
		{
			Account account;
			accounts.TryGetValue(UserOf(jid), out account);
			return account;
		}

		private Session Online(string jid)
		{
			Session session;
			online.TryGetValue(UserOf(jid), out session);
			return session;
		}

		private static string UserOf(string jid)
		{
			int at = jid.IndexOf('@');
			return at < 0 ? jid : jid.Substring(0, at);
		}

		private static string Bare(string jid)
		{
			if (jid == null)
			{
				return "";
			}
			int slash = jid.IndexOf('/');
			return slash < 0 ? jid : jid.Substring(0, slash);
		}

		private static string Field(string[] f, int index)
		{
			return index < f.Length ? f[index] : null;
		}

		private static string Stamp()
		{
			return DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
		}

		#endregion Helpers
	}
}
