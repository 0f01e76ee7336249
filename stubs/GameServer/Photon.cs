// Stand-in for the game's servers (not the real server): the Photon lobby and game server
// transport, the other end of the client's PhotonClient. Frames (integers little-endian):
//   int32 length of the rest; byte kind (1 request, 2 response, 3 event); byte code;
//   int32 ServerResult (responses only); int32 payload length, payload; token UTF-8 to the end
//   (requests only).
// A payload is the DTO as JSON, or the bytes of the type's own codec (public static
// byte[] Serialize(object)) when it has one: the battle event args, the price responses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.UserType;

namespace GameServer
{
	public class Session
	{
		public TcpClient Tcp;
		public Stream Stream;
		public readonly object WriteLock = new object();
		/// <summary>Connected to the game server's port rather than the lobby's.</summary>
		public bool OnGamePort;
		/// <summary>Set by RegisterRequest (lobby) or ClientGameRegisterRequest (game server).</summary>
		public Account Account;
		public GameRoom Room;
		/// <summary>The player's index in Room's match; -1 for a spectator.</summary>
		public int PlayerIndex = -1;
		public bool Closed;
	}

	public class PhotonServer
	{
		public const byte KindRequest = 1;
		public const byte KindResponse = 2;
		public const byte KindEvent = 3;

		private readonly Server _server;
		private readonly List<TcpListener> _listeners = new List<TcpListener>();
		private readonly List<Action> _later = new List<Action>();
		private int _answering;
		public readonly List<Session> Sessions = new List<Session>();

		public PhotonServer(Server server)
		{
			_server = server;
		}

		public void Start()
		{
			Listen(_server.Settings.Ports.Lobby, false);
			Listen(_server.Settings.Ports.Game, true);
		}

		public void Stop()
		{
			foreach (TcpListener listener in _listeners)
			{
				listener.Stop();
			}
			lock (_server.Sync)
			{
				foreach (Session s in Sessions.ToArray())
				{
					s.Tcp.Close();
				}
			}
		}

		private void Listen(int port, bool game)
		{
			TcpListener listener = new TcpListener(IPAddress.Parse(_server.Settings.Host), port);
			listener.Start();
			_listeners.Add(listener);
			Thread accept = new Thread(delegate () { AcceptLoop(listener, game); });
			accept.IsBackground = true;
			accept.Name = game ? "Game server" : "Lobby";
			accept.Start();
		}

		private void AcceptLoop(TcpListener listener, bool game)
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
				tcp.NoDelay = true;
				tcp.SendTimeout = 10000;
				Session s = new Session() { Tcp = tcp, Stream = tcp.GetStream(), OnGamePort = game };
				lock (_server.Sync)
				{
					Sessions.Add(s);
				}
				Thread reader = new Thread(delegate () { ReadLoop(s); });
				reader.IsBackground = true;
				reader.Name = "Photon session";
				reader.Start();
			}
		}

		private void ReadLoop(Session s)
		{
			try
			{
				BinaryReader reader = new BinaryReader(s.Stream);
				while (true)
				{
					int length = reader.ReadInt32();
					byte[] body = reader.ReadBytes(length);
					if (body.Length < length || length < 2)
					{
						break;
					}
					BinaryReader frame = new BinaryReader(new MemoryStream(body));
					byte kind = frame.ReadByte();
					byte code = frame.ReadByte();
					byte[] payload = frame.ReadBytes(frame.ReadInt32());
					string token = Encoding.UTF8.GetString(frame.ReadBytes(length - (int)frame.BaseStream.Position));
					if (kind != KindRequest)
					{
						continue;
					}
					lock (_server.Sync)
					{
						if (s.Closed)
						{
							break;
						}
						Request(s, code, Encoding.UTF8.GetString(payload), token);
					}
				}
			}
			catch (Exception ex)
			{
				if (!(ex is IOException || ex is EndOfStreamException || ex is ObjectDisposedException))
				{
					Console.WriteLine("GameServer: " + ex);
				}
			}
			lock (_server.Sync)
			{
				Close(s);
			}
		}

		public void Close(Session s)
		{
			if (s.Closed)
			{
				return;
			}
			s.Closed = true;
			Sessions.Remove(s);
			s.Tcp.Close();
			_server.Lobby.Left(s);
			if (s.Room != null)
			{
				s.Room.Left(s);
			}
		}

		private void Request(Session s, byte code, string json, string token)
		{
			ServerResult result;
			object response;
			_answering++;
			try
			{
				result = _server.Lobby.Handle(s, code, json, token, out response);
			}
			catch (Exception ex)
			{
				Console.WriteLine("GameServer: request " + code + ": " + ex);
				result = ServerResult.SERVER_EXCEPTION;
				response = null;
			}
			_server.Log("photon " + (s.Account != null ? s.Account.UId.ToString() : "-") + " " + (ClientRequestCode)code + " " + json + " -> " + result
				+ " " + (response != null ? JsonConvert.SerializeObject(response) : ""));
			Send(s, KindResponse, code, result, response);
			_answering--;
			Flush();
		}

		/// <summary>Runs an action (a push) once the answer being made, if any, has been sent.</summary>
		public void Later(Action action)
		{
			_later.Add(action);
			if (_answering == 0)
			{
				Flush();
			}
		}

		private void Flush()
		{
			while (_later.Count > 0)
			{
				Action action = _later[0];
				_later.RemoveAt(0);
				action();
			}
		}

		#region Sending

		public void Push(Session s, ClientEventCode code, object payload)
		{
			Send(s, KindEvent, (byte)code, ServerResult.SUCCESS, payload);
		}

		public void Send(Session s, byte kind, byte code, ServerResult result, object payload)
		{
			if (s == null || s.Closed)
			{
				return;
			}
			MemoryStream body = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(body);
			writer.Write(kind);
			writer.Write(code);
			if (kind == KindResponse)
			{
				writer.Write((int)result);
			}
			byte[] bytes = Encode(payload);
			writer.Write(bytes.Length);
			writer.Write(bytes);
			writer.Flush();
			byte[] frame = new byte[body.Length + 4];
			BitConverter.GetBytes((int)body.Length).CopyTo(frame, 0);
			body.ToArray().CopyTo(frame, 4);
			try
			{
				lock (s.WriteLock)
				{
					s.Stream.Write(frame, 0, frame.Length);
				}
			}
			catch (Exception)
			{
				// The session's reader sees the broken socket and closes it.
			}
		}

		private static readonly Dictionary<Type, MethodInfo> Codecs = new Dictionary<Type, MethodInfo>();

		public static byte[] Encode(object payload)
		{
			if (payload == null)
			{
				return new byte[0];
			}
			MethodInfo codec;
			lock (Codecs)
			{
				Type type = payload.GetType();
				if (!Codecs.TryGetValue(type, out codec))
				{
					codec = type.GetMethod("Serialize", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(object) }, null);
					if (codec != null && (codec.ReturnType != typeof(byte[]) || type.GetMethod("Deserialize", new Type[] { typeof(byte[]) }) == null))
					{
						codec = null;
					}
					Codecs[type] = codec;
				}
			}
			return codec != null ? (byte[])codec.Invoke(null, new object[] { payload }) : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
		}

		#endregion

		#region Sessions

		/// <summary>The registered lobby session of a player, or null when the player is not in the lobby.</summary>
		public Session LobbySession(long uid)
		{
			return Sessions.FirstOrDefault(s => !s.OnGamePort && s.Account != null && s.Account.UId == uid);
		}

		/// <summary>Sends an InvalidateUserDataEvent for each part that changed.</summary>
		public void Invalidate(Account a, UpdateDataType types)
		{
			Session s = LobbySession(a.UId);
			if (s == null)
			{
				s = Sessions.FirstOrDefault(x => x.Account == a);
			}
			foreach (UpdateDataType type in new UpdateDataType[] { UpdateDataType.USERINFO, UpdateDataType.PROFILEINFO, UpdateDataType.PLAYERINFO,
				UpdateDataType.GAMEINFO, UpdateDataType.HISTORYRECORDINFO, UpdateDataType.TEAMMEMBERINFO })
			{
				if ((types & type) != 0)
				{
					InvalidateUserDataEvent changed = new InvalidateUserDataEvent() { UpdateDataType = type };
					Later(delegate { Push(s, ClientEventCode.InvalidateUserDataEvent, changed); });
				}
			}
		}

		#endregion
	}
}
