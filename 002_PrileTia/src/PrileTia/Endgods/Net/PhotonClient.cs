// Wire format between PhotonClient and the lobby / game server, over one TCP connection.
// Every message is one frame; integers are little-endian:
//
//   int32   length: the number of bytes that follow in this frame
//   byte    kind:   1 request (client to server), 2 response, 3 event (server to client)
//   byte    code:   ClientRequestCode for a request; its response carries the same number as
//                   ClientResponseCode; ClientEventCode for an event
//   int32   result: ServerResult of the answer (responses only)
//   int32   payload length, then the payload bytes
//   bytes   token:  the session token, UTF-8, up to the end of the frame (requests only; empty
//                   when not logged in)
//
// The payload is the message DTO as JSON (Json.NET, UTF-8), except for types that carry their own
// binary codec, a public static byte[] Serialize(object) / object Deserialize(byte[]) pair: those
// travel as the codec's bytes. That is the case of the battle event args in BattleEvents and of
// GetLatestPriceHeroResponse / GetLatestPriceItemResponse. A request payload is the request DTO,
// a response payload the response DTO of that request, and an event payload is of the type
// EventPayloadType gives for its code: for a battle event with a codec the BattleEvents args
// themselves (BattleHeroSpawnEvent and BattleComboSpawnEvent: BattleHeroSpawnSucceedEventArgs,
// BattleMatchUpdateEvent: BattleMatchUpdateEventArgs, ...), for the others their *EventMsg or
// *Event DTO (BattleReadyEvent: BattleReadyEventMsg, FindMatchEvent: FindMatchEvent, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;

namespace PrileTia.Endgods.Net
{
	/// <summary>
	/// Client of the lobby server and of the game servers. It connects to ServerAddress ("host:port")
	/// when the first request is queued, sends the queued requests in order, and reads answers and
	/// events on a socket thread. Answers, events, the connection and its loss are all reported in
	/// Update, on the frame loop.
	/// </summary>
	public class PhotonClient : MonoBehaviour
	{
		public const byte KindRequest = 1;
		public const byte KindResponse = 2;
		public const byte KindEvent = 3;

		/// <summary>
		/// The server to connect to, "host:port". Change it only while disconnected.
		/// </summary>
		public string ServerAddress;

		/// <summary>
		/// Every answer: the server's result and a PhotonResponse. Handlers check the response code
		/// and unsubscribe when they take an answer.
		/// </summary>
		public event ServerCallback OnResponseCallback;

		/// <summary>
		/// Every event: Success and a PhotonEvent.
		/// </summary>
		public event ServerCallback OnEventCallback;

		public event ServerCallback OnConnectCallback;

		/// <summary>
		/// A failed connection or a lost one, with OfflineReason as the payload. Disconnect does not
		/// raise it.
		/// </summary>
		public event ServerCallback OnDisconnectCallback;

		/// <summary>
		/// Why the last connection failed or was lost.
		/// </summary>
		public string OfflineReason { get; private set; }

		private Connection _connection;
		private readonly Queue<byte[]> _outgoing = new Queue<byte[]>();
		private readonly Dictionary<byte, Type> _responseTypes = new Dictionary<byte, Type>();
		private readonly object _incomingLock = new object();
		private readonly Queue<Incoming> _incoming = new Queue<Incoming>();

		#region Connection

		private class Connection
		{
			public string Address;
			public TcpClient Client;
			public Stream Stream;
			public bool Connected;
			public volatile bool Closing;
		}

		private enum IncomingKind
		{
			Connected,
			ConnectFailed,
			Frame,
			Closed
		}

		private class Incoming
		{
			public Connection Connection;
			public IncomingKind Kind;
			public PhotonFrame Frame;
			public ServerResult Result;
			public string Reason;
		}

		/// <summary>
		/// Queues a request; it is sent, after connecting if needed, on the next frame. The answer is
		/// read as TResp.
		/// </summary>
		public void QueueRequest<TReq, TResp>(byte code, TReq request, string token)
		{
			_responseTypes[code] = typeof(TResp);
			PhotonFrame frame = new PhotonFrame();
			frame.Kind = KindRequest;
			frame.Code = code;
			frame.Payload = EncodePayload(request);
			frame.Token = token;
			_outgoing.Enqueue(frame.ToBytes());
		}

		/// <summary>
		/// Closes the connection and drops the requests not sent yet.
		/// </summary>
		public void Disconnect()
		{
			_outgoing.Clear();
			if (_connection != null)
			{
				Logger.Debug("PhotonClient::Disconnect " + _connection.Address);
				Close(_connection);
				_connection = null;
			}
		}

		private static void Close(Connection connection)
		{
			lock (connection)
			{
				connection.Closing = true;
				if (connection.Client != null)
				{
					connection.Client.Close();
				}
			}
		}

		private void Connect()
		{
			string host;
			int port;
			if (!ParseAddress(ServerAddress, out host, out port))
			{
				_outgoing.Clear();
				Lost(ServerResult.NetworkError, "Invalid server address \"" + ServerAddress + "\"");
				return;
			}

			Logger.Debug("PhotonClient::Connect " + ServerAddress);
			Connection connection = new Connection();
			connection.Address = ServerAddress;
			_connection = connection;

			Thread reader = new Thread(() => Run(connection, host, port));
			reader.IsBackground = true;
			reader.Name = "PhotonClient " + ServerAddress;
			reader.Start();
		}

		private static bool ParseAddress(string address, out string host, out int port)
		{
			host = null;
			port = 0;
			if (string.IsNullOrEmpty(address))
			{
				return false;
			}
			int colon = address.LastIndexOf(':');
			if (colon <= 0 || !int.TryParse(address.Substring(colon + 1), out port))
			{
				return false;
			}
			host = address.Substring(0, colon);
			return true;
		}

		/// <summary>
		/// Socket thread: connects, then reads frames until the connection ends.
		/// </summary>
		private void Run(Connection connection, string host, int port)
		{
			try
			{
				TcpClient client = new TcpClient();
				client.NoDelay = true;
				lock (connection)
				{
					if (connection.Closing)
					{
						return;
					}
					connection.Client = client;
				}
				client.Connect(host, port);
				connection.Stream = client.GetStream();
			}
			catch (Exception ex)
			{
				Post(new Incoming() { Connection = connection, Kind = IncomingKind.ConnectFailed, Result = ServerResult.NetworkError,
					Reason = "Cannot connect to " + connection.Address + ": " + ex.Message });
				return;
			}

			Post(new Incoming() { Connection = connection, Kind = IncomingKind.Connected });

			try
			{
				while (true)
				{
					PhotonFrame frame = PhotonFrame.Read(connection.Stream);
					if (frame == null)
					{
						Post(new Incoming() { Connection = connection, Kind = IncomingKind.Closed, Result = ServerResult.ServerError,
							Reason = "The server " + connection.Address + " closed the connection" });
						return;
					}
					Post(new Incoming() { Connection = connection, Kind = IncomingKind.Frame, Frame = frame });
				}
			}
			catch (Exception ex)
			{
				if (!connection.Closing)
				{
					Post(new Incoming() { Connection = connection, Kind = IncomingKind.Closed, Result = ServerResult.ExceptionError,
						Reason = "Connection to " + connection.Address + " lost: " + ex.Message });
				}
			}
		}

		private void Post(Incoming incoming)
		{
			lock (_incomingLock)
			{
				_incoming.Enqueue(incoming);
			}
		}

		/// <summary>
		/// Ends the current connection after a failure and reports it.
		/// </summary>
		private void Lost(ServerResult result, string reason)
		{
			if (_connection != null)
			{
				Close(_connection);
				_connection = null;
			}
			OfflineReason = reason;
			Logger.Warn("PhotonClient::" + reason);
			if (OnDisconnectCallback != null)
			{
				OnDisconnectCallback(result, reason);
			}
		}

		#endregion

		#region Frame loop

		void Update()
		{
			List<Incoming> arrived;
			lock (_incomingLock)
			{
				arrived = new List<Incoming>(_incoming);
				_incoming.Clear();
			}

			for (int i = 0; i < arrived.Count; i++)
			{
				Incoming incoming = arrived[i];
				// Anything from a connection closed since is dropped.
				if (incoming.Connection != _connection)
				{
					continue;
				}
				switch (incoming.Kind)
				{
				case IncomingKind.Connected:
					_connection.Connected = true;
					Logger.Debug("PhotonClient::Connected " + _connection.Address);
					if (OnConnectCallback != null)
					{
						OnConnectCallback(ServerResult.SUCCESS, null);
					}
					break;
				case IncomingKind.ConnectFailed:
					_outgoing.Clear();
					Lost(incoming.Result, incoming.Reason);
					break;
				case IncomingKind.Closed:
					Lost(incoming.Result, incoming.Reason);
					break;
				case IncomingKind.Frame:
					Dispatch(incoming.Frame);
					break;
				}
			}

			if (_outgoing.Count > 0)
			{
				if (_connection == null)
				{
					Connect();
				}
				else if (_connection.Connected)
				{
					SendQueued();
				}
			}
		}

		private void SendQueued()
		{
			try
			{
				while (_outgoing.Count > 0)
				{
					byte[] bytes = _outgoing.Peek();
					_connection.Stream.Write(bytes, 0, bytes.Length);
					_outgoing.Dequeue();
				}
				_connection.Stream.Flush();
			}
			catch (Exception ex)
			{
				Lost(ServerResult.ExceptionError, "Cannot send to " + _connection.Address + ": " + ex.Message);
			}
		}

		private void Dispatch(PhotonFrame frame)
		{
			if (frame.Kind == KindResponse)
			{
				Type type;
				if (!_responseTypes.TryGetValue(frame.Code, out type))
				{
					type = typeof(BaseResponseMsg);
				}
				PhotonResponse response = new PhotonResponse();
				response.ResponseCode = (ClientResponseCode)frame.Code;
				response.Payload = DecodePayload(type, frame.Payload);
				Logger.DebugFormat("PhotonClient::Response {0} {1}", response.ResponseCode, frame.Result);
				// The answer goes to the handlers in the order they subscribed. A handler that
				// unsubscribes while handling it has taken it, and the later ones do not see it, so
				// requests waiting for the same code get their answers in turn.
				if (OnResponseCallback != null)
				{
					foreach (Delegate handler in OnResponseCallback.GetInvocationList())
					{
						((ServerCallback)handler)(frame.Result, response);
						if (OnResponseCallback == null || Array.IndexOf(OnResponseCallback.GetInvocationList(), handler) < 0)
						{
							break;
						}
					}
				}
			}
			else if (frame.Kind == KindEvent)
			{
				PhotonEvent photonEvent = new PhotonEvent();
				photonEvent.EventCode = (ClientEventCode)frame.Code;
				photonEvent.Payload = DecodePayload(EventPayloadType(photonEvent.EventCode), frame.Payload);
				if (OnEventCallback != null)
				{
					OnEventCallback(ServerResult.SUCCESS, photonEvent);
				}
			}
			else
			{
				Logger.WarnFormat("PhotonClient::Dispatch: unexpected frame kind {0}", frame.Kind);
			}
		}

		void OnDestroy()
		{
			Disconnect();
		}

		void OnApplicationQuit()
		{
			Disconnect();
		}

		#endregion

		#region Payloads

		private static readonly Dictionary<ClientEventCode, Type> EventTypes = new Dictionary<ClientEventCode, Type>()
		{
			{ ClientEventCode.UnknownReqestEvent, typeof(UnknowRequestEvent) },
			{ ClientEventCode.FindMatchEvent, typeof(FindMatchEvent) },
			{ ClientEventCode.BattleReadyEvent, typeof(BattleReadyEventMsg) },
			{ ClientEventCode.BattleStartEvent, typeof(BattleStartEventMsg) },
			{ ClientEventCode.BattleQuitEvent, typeof(BattleQuitEventMsg) },
			{ ClientEventCode.BattleRoomJoinSucceedEvent, typeof(BattleJoinSucceedEventMsg) },
			{ ClientEventCode.BattleRoomJoinFailedEvent, typeof(BattleJoinSucceedEventMsg) },
			{ ClientEventCode.BattleHeroSpawnEvent, typeof(BattleHeroSpawnSucceedEventArgs) },
			{ ClientEventCode.BattleHeroSpawnFailedEvent, typeof(BattleHeroSpawnedFailedEventMsg) },
			{ ClientEventCode.BattleComboSpawnEvent, typeof(BattleHeroSpawnSucceedEventArgs) },
			{ ClientEventCode.BattleEndEvent, typeof(BattleEndEventMsg) },
			{ ClientEventCode.BattleMatchUpdateEvent, typeof(BattleMatchUpdateEventArgs) },
			{ ClientEventCode.BattleHeroUpdateEvent, typeof(BattleHeroUpdateEventArgs) },
			{ ClientEventCode.BattleProjectileSpawnEvent, typeof(BattleProjectileSpawnedEventArgs) },
			{ ClientEventCode.BattleProjectileUpdateEvent, typeof(BattleProjectileUpdateEventArgs) },
			{ ClientEventCode.BattleProjectileHitEvent, typeof(BattleProjectileHitEventArgs) },
			{ ClientEventCode.BattleObjectRemovedEvent, typeof(BattleObjectRemovedEventArgs) },
			{ ClientEventCode.BattleEffectAppliedEvent, typeof(BattleEffectAppliedEventArgs) },
			{ ClientEventCode.BattleEffectRemovedEvent, typeof(BattleEffectRemovedEventArgs) },
			{ ClientEventCode.BattleArtifactHitEvent, typeof(BattleArtifactHitEventArgs) },
			{ ClientEventCode.IAPSuccessEvent, typeof(IAPSuccessEvent) },
			{ ClientEventCode.InvalidateUserDataEvent, typeof(InvalidateUserDataEvent) },
			{ ClientEventCode.BattleHeroStateChangeEvent, typeof(BattleHeroStateChangeEventArgs) },
			{ ClientEventCode.PvpAccepted, typeof(PvpAcceptEvent) },
			{ ClientEventCode.PvpRejected, typeof(PvpRejectEvent) },
			{ ClientEventCode.BattleTrapUpdated, typeof(BattleTrapUpdateEventArgs) },
			{ ClientEventCode.BattleTrapSpawned, typeof(BattleTrapSpawnedEventArgs) },
			{ ClientEventCode.BattleHeroHitEvent, typeof(BattleHeroHitEventArgs) },
			{ ClientEventCode.BattleMatchPauseEvent, typeof(BattlePauseEventMsg) },
			{ ClientEventCode.ReLoginNewLobby, typeof(ReLoginEvent) },
			{ ClientEventCode.BattleHeroPlayerIndexChanged, typeof(BattleHeroPlayerIndexChangedMsg) },
		};

		private static readonly Dictionary<Type, MethodInfo[]> Codecs = new Dictionary<Type, MethodInfo[]>();

		/// <summary>
		/// The payload type of an event code; BaseEventMsg for the codes that carry nothing.
		/// </summary>
		public static Type EventPayloadType(ClientEventCode code)
		{
			Type type;
			return EventTypes.TryGetValue(code, out type) ? type : typeof(BaseEventMsg);
		}

		/// <summary>
		/// The type's Serialize and Deserialize codec methods, or null when it has none.
		/// </summary>
		private static MethodInfo[] Codec(Type type)
		{
			lock (Codecs)
			{
				MethodInfo[] codec;
				if (!Codecs.TryGetValue(type, out codec))
				{
					MethodInfo serialize = type.GetMethod("Serialize", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(object) }, null);
					MethodInfo deserialize = type.GetMethod("Deserialize", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(byte[]) }, null);
					if (serialize != null && deserialize != null && serialize.ReturnType == typeof(byte[]))
					{
						codec = new MethodInfo[] { serialize, deserialize };
					}
					Codecs[type] = codec;
				}
				return codec;
			}
		}

		public static byte[] EncodePayload(object payload)
		{
			if (payload == null)
			{
				return new byte[0];
			}
			MethodInfo[] codec = Codec(payload.GetType());
			if (codec != null)
			{
				return (byte[])codec[0].Invoke(null, new object[] { payload });
			}
			return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
		}

		public static object DecodePayload(Type type, byte[] payload)
		{
			if (payload == null || payload.Length == 0)
			{
				return null;
			}
			MethodInfo[] codec = Codec(type);
			if (codec != null)
			{
				return codec[1].Invoke(null, new object[] { payload });
			}
			return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(payload), type);
		}

		#endregion
	}

	/// <summary>
	/// One frame of the format described at the top of PhotonClient.cs.
	/// </summary>
	public class PhotonFrame
	{
		public byte Kind;
		public byte Code;
		public ServerResult Result;
		public byte[] Payload;
		public string Token;

		public byte[] ToBytes()
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(body);
			writer.Write(Kind);
			writer.Write(Code);
			if (Kind == PhotonClient.KindResponse)
			{
				writer.Write((int)Result);
			}
			byte[] payload = Payload ?? new byte[0];
			writer.Write(payload.Length);
			writer.Write(payload);
			if (Kind == PhotonClient.KindRequest && Token != null)
			{
				writer.Write(Encoding.UTF8.GetBytes(Token));
			}
			writer.Flush();

			MemoryStream frame = new MemoryStream();
			BinaryWriter frameWriter = new BinaryWriter(frame);
			frameWriter.Write((int)body.Length);
			frameWriter.Write(body.ToArray());
			frameWriter.Flush();
			return frame.ToArray();
		}

		/// <summary>
		/// Reads one frame; null when the stream ends cleanly before a new frame.
		/// </summary>
		public static PhotonFrame Read(Stream stream)
		{
			byte[] lengthBytes = new byte[4];
			if (!ReadFully(stream, lengthBytes, true))
			{
				return null;
			}
			int length = BitConverter.ToInt32(lengthBytes, 0);
			if (length < 2)
			{
				throw new IOException("Bad frame length " + length);
			}
			byte[] body = new byte[length];
			ReadFully(stream, body, false);

			BinaryReader reader = new BinaryReader(new MemoryStream(body));
			PhotonFrame frame = new PhotonFrame();
			frame.Kind = reader.ReadByte();
			frame.Code = reader.ReadByte();
			if (frame.Kind == PhotonClient.KindResponse)
			{
				frame.Result = (ServerResult)reader.ReadInt32();
			}
			frame.Payload = reader.ReadBytes(reader.ReadInt32());
			if (frame.Kind == PhotonClient.KindRequest)
			{
				frame.Token = Encoding.UTF8.GetString(reader.ReadBytes(length - (int)reader.BaseStream.Position));
			}
			return frame;
		}

		/// <summary>
		/// Fills buffer; false when the stream ends before the first byte and endAllowed is set.
		/// </summary>
		private static bool ReadFully(Stream stream, byte[] buffer, bool endAllowed)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0)
				{
					if (read == 0 && endAllowed)
					{
						return false;
					}
					throw new EndOfStreamException();
				}
				read += n;
			}
			return true;
		}
	}
}
