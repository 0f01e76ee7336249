// Stand-in for the MatriX XMPP library (not the real SDK): an XMPP-like client over a plain line protocol on TCP.
//
// Wire: UTF-8 text, one command per line ending in "\n". Fields are separated by one space. In a field '\' is written
// "\\", space "\s", LF "\n", CR "\r"; a field that is exactly "\-" is the empty string and "\0" is null.
// Address: Hostname "host" or "host:port" (port 5222 when none is given; Hostname null means XmppDomain).
// Jids are "user@domain" (bare), "user@domain/resource" (full), rooms "room@conference.domain", occupants "room@conf/nick".
// Client to server:
//   LOGIN user password domain       -> LOGIN-OK fulljid | AUTH-ERR invalid-username|not-authorized
//   REGFORM                          -> REGFORM   (the registration form; the client fills it in and sends REGISTER)
//   REGISTER user password domain    -> REG-OK | REG-ERR conflict|not-acceptable (after REG-OK the client sends LOGIN)
//   ROSTER                           -> ROSTER-START, ROSTER-ITEM jid none|subscribe (one per item), ROSTER-END (client then sends PRES available)
//   ROSTER-ADD jid name              -> server pushes ROSTER-ITEM jid ask for the added item
//   ROSTER-REMOVE jid                -> item dropped; subscriptions both ways end (peer gets PRES unsubscribe/unsubscribed)
//   PRES available|unavailable       -> own availability, sent to every contact subscribed to us; the first "available" also
//                                       brings the online contacts' PRES available, stored PRES subscribe and stored MSG chat
//   SUB jid                          -> peer gets PRES subscribe from (stored while offline); our item gets ask=subscribe (pushed)
//   UNSUB jid                        -> peer gets PRES unsubscribe from (stored while offline); we get PRES unavailable from peer
//   APPROVE jid                      -> peer gets PRES subscribed from (stored while offline), then our PRES available if we are online
//   DENY jid                         -> peer gets PRES unsubscribed from (stored while offline); a pending request from peer is dropped
//   MSG type to subject body         -> type chat|headline to a user (chat stored while offline, headline dropped),
//                                       groupchat to a room we are in (sent to every occupant, kept as room history)
//   JOIN room nick history(1|0)      -> PRES available room/nick2 per occupant, then our own PRES available room/nick 110[,201]
//                                       (201: room has been created), then the history as MSG groupchat with stamps
//   EXIT room nick                   -> every occupant (us too) gets PRES unavailable room/nick
//   INSTANT room                     -> accepts the default configuration of a room we created
//   DISCO jid                        -> DISCO-ITEMS jid item1 item2 ... (for a conference domain: its rooms)
//   BYE                              -> the server ends the session (contacts get PRES unavailable) and closes
// Server to client (besides the replies above):
//   PRES type from [codes]           -> type available|unavailable|subscribe|subscribed|unsubscribe|unsubscribed|error;
//                                       codes only on room presences: comma separated status codes ("\-" when none)
//   MSG type from subject body stamp -> stamp "\0" for a live message, else UTC ISO-8601 ("o") of a stored one
//   ROSTER-ITEM jid ask              -> also pushed whenever an item of our roster changes (add, SUB, APPROVE, DENY, UNSUB)
//   ERR reason                       -> an unknown command, or any command but LOGIN/REGFORM/REGISTER before login (OnError)
//   BYE                              -> the server closed the session (e.g. same user signed in elsewhere)
//
// Events are never raised on the socket thread: they wait in one queue until XmppClient.Poll() runs them, so the host's
// frame loop (Unity's main thread) must call XmppClient.Poll() once per frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Matrix.Xmpp.Disco;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Sasl;

namespace Matrix.Xmpp.Client
{
	public class XmppClient
	{
		private const int DefaultPort = 5222;

		private static readonly Queue<Action> pending = new Queue<Action>();

		private Connection connection;

		public string Username { get; set; }
		public string Password { get; set; }
		public string Hostname { get; set; }
		public string XmppDomain { get; set; }
		public bool ResolveSrvRecords { get; set; }
		public bool RegisterNewAccount { get; set; }

		public event EventHandler<SaslEventArgs> OnAuthError;
		public event EventHandler<ExceptionEventArgs> OnError;
		public event EventHandler<EventArgs> OnLogin;
		public event EventHandler<EventArgs> OnClose;
		public event EventHandler<EventArgs> OnRosterStart;
		public event EventHandler<RosterEventArgs> OnRosterItem;
		public event EventHandler<EventArgs> OnRosterEnd;
		public event EventHandler<EventArgs> OnRegister;
		public event EventHandler<IqEventArgs> OnRegisterError;
		public event EventHandler<Matrix.Xmpp.Register.RegisterEventArgs> OnRegisterInformation;
		public event EventHandler<MessageEventArgs> OnMessage;
		public event EventHandler<PresenceEventArgs> OnPresence;
		public event EventHandler<TextEventArgs> OnSendXml;
		public event EventHandler<TextEventArgs> OnReceiveXml;

		internal event EventHandler<DiscoIqEventArgs> DiscoItemsReceived;

		/// <summary>
		/// Runs every event that arrived since the last call, in arrival order, on the calling thread.
		/// </summary>
		public static void Poll()
		{
			while (true)
			{
				Action action;
				lock (pending)
				{
					if (pending.Count == 0)
					{
						return;
					}
					action = pending.Dequeue();
				}
				action();
			}
		}

		private static void Post(Action action)
		{
			lock (pending)
			{
				pending.Enqueue(action);
			}
		}

		/// <summary>
		/// Connects in the background, then registers (RegisterNewAccount) and/or logs in, fetches the roster and
		/// sends the initial presence. A session still open is dropped without OnClose.
		/// </summary>
		public void Open()
		{
			if (connection != null)
			{
				connection.Drop();
			}
			string address = Hostname ?? XmppDomain ?? "";
			string host = address;
			int port = DefaultPort;
			int colon = address.LastIndexOf(':');
			int parsed;
			if (colon > 0 && int.TryParse(address.Substring(colon + 1), out parsed))
			{
				host = address.Substring(0, colon);
				port = parsed;
			}
			connection = new Connection(this, host, port, Username, Password, XmppDomain);
			if (RegisterNewAccount)
			{
				connection.Write(Wire.Encode("REGFORM"));
			}
			else
			{
				connection.Write(Wire.Encode("LOGIN", Username, Password, XmppDomain));
			}
			connection.Start();
		}

		/// <summary>Ends the session; OnClose follows on a later Poll.</summary>
		public void Close()
		{
			if (connection == null)
			{
				return;
			}
			connection.Write(Wire.Encode("BYE"));
			connection.Drop();
			connection = null;
			Post(delegate { Raise(OnClose, new EventArgs()); });
		}

		public void Send(Message message)
		{
			SendLine("MSG", TypeName(message.Type), Text(message.To), message.Subject, message.Body);
		}

		internal void SendLine(params string[] fields)
		{
			if (connection != null)
			{
				connection.Write(Wire.Encode(fields));
			}
		}

		private void Raise<T>(EventHandler<T> handler, T args)
		{
			if (handler != null)
			{
				handler(this, args);
			}
		}

		private static string Text(Jid jid)
		{
			return jid == null ? null : jid.ToString();
		}

		private static string TypeName(Enum type)
		{
			return type.ToString().ToLowerInvariant();
		}

		private static T ParseType<T>(string name) where T : struct
		{
			T value;
			Enum.TryParse<T>(name, true, out value);
			return value;
		}

		#region Incoming
		/// <summary>Queues work for Poll, skipped if the session has been closed or replaced by then.</summary>
		private void PostFor(Connection from, Action action)
		{
			Post(delegate
			{
				if (connection == from)
				{
					action();
				}
			});
		}

		private void Handle(Connection from, string[] f)
		{
			switch (f[0])
			{
			case "REGFORM":
			{
				Matrix.Xmpp.Register.Register register = new Matrix.Xmpp.Register.Register();
				register.Username = from.User;
				register.Password = from.Password;
				register.Add(new Matrix.Xmpp.XData.Data());
				Raise(OnRegisterInformation, new Matrix.Xmpp.Register.RegisterEventArgs(register));
				from.User = register.Username;
				from.Password = register.Password;
				from.Write(Wire.Encode("REGISTER", from.User, from.Password, from.Domain));
				break;
			}
			case "REG-OK":
				Raise(OnRegister, new EventArgs());
				from.Write(Wire.Encode("LOGIN", from.User, from.Password, from.Domain));
				break;
			case "REG-ERR":
				Raise(OnRegisterError, new IqEventArgs());
				break;
			case "LOGIN-OK":
				Raise(OnLogin, new EventArgs());
				from.Write(Wire.Encode("ROSTER"));
				break;
			case "AUTH-ERR":
			{
				Failure failure = new Failure();
				failure.Condition = Field(f, 1) == "invalid-username" ? FailureCondition.InvalidUsername : FailureCondition.NotAuthorized;
				Raise(OnAuthError, new SaslEventArgs(failure));
				break;
			}
			case "ROSTER-START":
				Raise(OnRosterStart, new EventArgs());
				break;
			case "ROSTER-ITEM":
			{
				RosterItem item = new RosterItem();
				item.Jid = Field(f, 1);
				item.Ask = ParseType<Ask>(Field(f, 2));
				Raise(OnRosterItem, new RosterEventArgs(item));
				break;
			}
			case "ROSTER-END":
				Raise(OnRosterEnd, new EventArgs());
				if (!from.PresenceSent)
				{
					from.PresenceSent = true;
					from.Write(Wire.Encode("PRES", "available"));
				}
				break;
			case "PRES":
			{
				Presence presence = new Presence();
				presence.Type = ParseType<PresenceType>(Field(f, 1));
				presence.From = Field(f, 2);
				if (f.Length > 3)
				{
					List<int> codes = new List<int>();
					foreach (string code in (f[3] ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						codes.Add(int.Parse(code, CultureInfo.InvariantCulture));
					}
					presence.MucUser = new Matrix.Xmpp.Muc.User.X(codes);
				}
				Raise(OnPresence, new PresenceEventArgs(presence));
				break;
			}
			case "MSG":
			{
				Message message = new Message();
				message.Type = ParseType<MessageType>(Field(f, 1));
				message.From = Field(f, 2);
				message.Subject = Field(f, 3);
				message.Body = Field(f, 4);
				if (Field(f, 5) != null)
				{
					message.XDelay = new Matrix.Xmpp.Delay.Delay();
					message.XDelay.Stamp = DateTime.Parse(f[5], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				}
				Raise(OnMessage, new MessageEventArgs(message));
				break;
			}
			case "DISCO-ITEMS":
			{
				Items items = new Items();
				for (int i = 2; i < f.Length; i++)
				{
					Item item = new Item();
					item.Jid = f[i];
					items.Add(item);
				}
				Raise(DiscoItemsReceived, new DiscoIqEventArgs(items));
				break;
			}
			case "ERR":
				Raise(OnError, new ExceptionEventArgs(new IOException("chat server: " + Field(f, 1))));
				break;
			case "BYE":
				ClosedByServer(from);
				break;
			}
		}

		private void ClosedByServer(Connection from)
		{
			from.Drop();
			connection = null;
			Raise(OnClose, new EventArgs());
		}

		private static string Field(string[] f, int index)
		{
			return index < f.Length ? f[index] : null;
		}
		#endregion Incoming

		#region Connection
		/// <summary>One TCP session: lines written before the socket connects wait and go out once it does.</summary>
		private class Connection
		{
			private readonly XmppClient owner;
			private readonly string host;
			private readonly int port;
			private readonly object sync = new object();
			private readonly List<string> unsent = new List<string>();
			private TcpClient tcp;
			private StreamWriter writer;
			private bool dropped;

			public string User;
			public string Password;
			public string Domain;
			public bool PresenceSent;

			public Connection(XmppClient owner, string host, int port, string user, string password, string domain)
			{
				this.owner = owner;
				this.host = host;
				this.port = port;
				User = user;
				Password = password;
				Domain = domain;
			}

			public void Start()
			{
				Thread reader = new Thread(Run);
				reader.IsBackground = true;
				reader.Name = "XmppClient " + host + ":" + port;
				reader.Start();
			}

			public void Write(string line)
			{
				lock (sync)
				{
					if (dropped)
					{
						return;
					}
					if (writer == null)
					{
						unsent.Add(line);
						return;
					}
					try
					{
						writer.Write(line + "\n");
						writer.Flush();
					}
					catch (Exception)
					{
						// The reader sees the broken socket and reports it.
					}
				}
			}

			public void Drop()
			{
				lock (sync)
				{
					dropped = true;
					if (tcp != null)
					{
						tcp.Close();
					}
				}
			}

			private void Run()
			{
				try
				{
					TcpClient client = new TcpClient();
					client.NoDelay = true;
					client.Connect(host, port);
					StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
					lock (sync)
					{
						tcp = client;
						if (dropped)
						{
							client.Close();
							return;
						}
						writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
						foreach (string line in unsent)
						{
							writer.Write(line + "\n");
						}
						unsent.Clear();
						writer.Flush();
					}
					string received;
					while ((received = reader.ReadLine()) != null)
					{
						string[] fields = Wire.Decode(received);
						if (fields.Length > 0)
						{
							owner.PostFor(this, delegate { owner.Handle(this, fields); });
						}
					}
					owner.PostFor(this, delegate { owner.ClosedByServer(this); });
				}
				catch (Exception ex)
				{
					lock (sync)
					{
						if (dropped)
						{
							return;
						}
					}
					owner.PostFor(this, delegate { owner.Raise(owner.OnError, new ExceptionEventArgs(ex)); });
				}
			}
		}
		#endregion Connection
	}

	/// <summary>The field escaping of the line protocol described at the top of this file (the chat server stand-in
	/// uses it too).</summary>
	public static class Wire
	{
		public static string Encode(params string[] fields)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < fields.Length; i++)
			{
				if (i > 0)
				{
					sb.Append(' ');
				}
				string field = fields[i];
				if (field == null)
				{
					sb.Append("\\0");
					continue;
				}
				if (field.Length == 0)
				{
					sb.Append("\\-");
					continue;
				}
				foreach (char c in field)
				{
					switch (c)
					{
					case '\\': sb.Append("\\\\"); break;
					case ' ': sb.Append("\\s"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					default: sb.Append(c); break;
					}
				}
			}
			return sb.ToString();
		}

		public static string[] Decode(string line)
		{
			string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (part == "\\0")
				{
					parts[i] = null;
					continue;
				}
				if (part == "\\-")
				{
					parts[i] = "";
					continue;
				}
				StringBuilder sb = new StringBuilder();
				for (int j = 0; j < part.Length; j++)
				{
					char c = part[j];
					if (c == '\\' && j + 1 < part.Length)
					{
						j++;
						switch (part[j])
						{
						case 's': c = ' '; break;
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						default: c = part[j]; break;
						}
					}
					sb.Append(c);
				}
				parts[i] = sb.ToString();
			}
			return parts;
		}
	}
}
