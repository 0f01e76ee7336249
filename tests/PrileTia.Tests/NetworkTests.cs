using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Scripts.ClientBattleTest;
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Net;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Net.Web.Dto;
using UnityEngine;
using Xunit;
using static PrileTia.Tests.BattleTestData;

namespace PrileTia.Tests
{
    /// <summary>
    /// The client's network layer against servers made in the test on 127.0.0.1, with the
    /// UnityEngine stand-in's frame loop driven here; and the playback of a saved replay.
    /// </summary>
    [Collection("UnityEngine frame loop")]
    public class NetworkTests
    {
        /// <summary>
        /// Runs frames, sleeping a little between them, until done() or ten seconds have passed.
        /// </summary>
        static bool Pump(Func<bool> done)
        {
            // The ten-second bound keeps a server that never answers from hanging the test; the
            // final done() call is returned so the caller can assert on it.
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Engine.Step(0.02f);
                // The short sleep gives the socket and server threads time to run between frame
                // steps.
                Thread.Sleep(2);
            }
            return done();
        }

        #region Web API

        /// <summary>
        /// Answers one HTTP request on a loopback port with the given JSON body, and keeps the
        /// request line and body it got.
        /// </summary>
        class OneShotHttpServer
        {
            /// <summary>
            /// Port 0 lets the operating system pick a free port; Port reads the chosen one back
            /// after Start.
            /// </summary>
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            readonly Thread _thread;
            public string RequestLine;
            public string ContentType;
            public string Body;

            public OneShotHttpServer(string answer)
            {
                _listener.Start();
                // This thread serves exactly one connection: it reads the header, reads the body
                // whose size Content-Length gives, writes the fixed answer and stops listening.
                _thread = new Thread(() =>
                {
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var head = new StringBuilder();
                        // Reading one byte at a time stops exactly at the blank line that ends the
                        // header, so no body byte is taken in with the header.
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        // The first line is the request line; header names are lower-cased below,
                        // so their case in the request does not matter.
                        var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        RequestLine = lines[0];
                        int length = 0;
                        foreach (var line in lines.Skip(1))
                        {
                            var colon = line.IndexOf(':');
                            var name = line.Substring(0, colon).Trim().ToLowerInvariant();
                            var value = line.Substring(colon + 1).Trim();
                            if (name == "content-length") length = int.Parse(value);
                            if (name == "content-type") ContentType = value;
                        }
                        // Without a Content-Length header the length stays 0 and the body is
                        // empty; Read can return fewer bytes than asked for, hence the loop.
                        var body = new byte[length];
                        for (int read = 0; read < length; )
                            read += stream.Read(body, read, length - read);
                        Body = Encoding.UTF8.GetString(body);

                        var answerBytes = Encoding.UTF8.GetBytes(answer);
                        // Content-Length counts the UTF-8 bytes of the answer rather than its
                        // characters, and Connection: close tells the client this socket takes no
                        // further request.
                        var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: "
                            + answerBytes.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(reply, 0, reply.Length);
                        stream.Write(answerBytes, 0, answerBytes.Length);
                    }
                    _listener.Stop();
                });
                // As a background thread, it cannot keep the test process alive if no client ever
                // connects.
                _thread.IsBackground = true;
                _thread.Start();
            }

            public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }
        }

        [Fact]
        public void WebClientJson_PostsTheRequestAndHandsBackTheTypedAnswerOnTheFrameLoop()
        {
            // The test asserts below that this Result of 0 is read as ServerResult.SUCCESS.
            var server = new OneShotHttpServer("{\"ServerTime\":\"2016-03-01T10:00:00.0000000Z\",\"Token\":\"tok-7\",\"Result\":0}");
            var go = new GameObject("web client");
            try
            {
                var web = go.AddComponent<WebClientJson>();
                web.ServerAddress = "http://127.0.0.1:" + server.Port + "/account";
                var messages = new List<string>();
                web.OnMessage = messages.Add;

                GenericWebResponse answer = null;
                GenericWebErrorResponse error = null;
                int answerThread = 0;
                // The request name is appended to ServerAddress, which yields the request line
                // POST /account/LoginGuestRequest asserted below.
                web.QueueRequest<LoginGuestRequest, LoginGuestResponse>("LoginGuestRequest",
                    new LoginGuestRequest { UId = 7, Password = "secret", Platform = PrileTia.Endgods.Domain.Enum.RuntimePlatform.Android },
                    r => { answer = r; answerThread = Thread.CurrentThread.ManagedThreadId; },
                    e => { error = e; return false; });

                // Pump until either callback runs; the answer callback must then have run on this
                // thread, the one that steps the frame loop.
                Assert.True(Pump(() => answer != null || error != null));
                Assert.Null(error);
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, answerThread);

                Assert.Equal("POST /account/LoginGuestRequest HTTP/1.1", server.RequestLine);
                Assert.StartsWith("application/json", server.ContentType);
                // The body must deserialize back into the same request that was queued.
                var sent = JsonConvert.DeserializeObject<LoginGuestRequest>(server.Body);
                Assert.Equal(7, sent.UId);
                Assert.Equal("secret", sent.Password);

                // The answer carries the typed LoginGuestResponse in its Object property, with the
                // token and server time copied from the JSON.
                var response = Assert.IsType<LoginGuestResponse>(answer.Object);
                Assert.Equal(PrileTia.Endgods.Net.Result.ServerResult.SUCCESS, response.Result);
                Assert.Equal("tok-7", response.Token);
                Assert.Equal("2016-03-01T10:00:00.0000000Z", response.ServerTime);
                Assert.Contains(messages, m => m.Contains("LoginGuestRequest"));
            }
            finally
            {
                UnityEngine.Object.Destroy(go);
                Engine.Step(0.02f);
            }
        }

        #endregion

        #region Lobby / game server

        [Fact]
        public void PhotonClient_SendsTheRequestFrameAndDeliversAnswerAndEventsOnTheFrameLoop()
        {
            // A loopback listener on a free port stands in for the lobby or game server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            PhotonFrame received = null;
            var spawn = new BattleHeroSpawnSucceedEventArgs { UniqueId = 12, HeroId = 3, LaneIndex = 1, PlayerIndex = 1,
                Position = new Vector3D(1, 2, 3), State = HeroStatus.Move };
            var server = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    // PhotonFrame.Read takes a single request frame from the stream; the server
                    // then writes one response and two events back to back.
                    received = PhotonFrame.Read(stream);
                    var frames = new[]
                    {
                        new PhotonFrame { Kind = PhotonClient.KindResponse, Code = (byte)ClientResponseCode.AcceptMatchResponse,
                            Result = ServerResult.MATCH_NOT_FOUND, Payload = PhotonClient.EncodePayload(new AcceptMatchResponse()) },
                        new PhotonFrame { Kind = PhotonClient.KindEvent, Code = (byte)ClientEventCode.FindMatchEvent,
                            Payload = PhotonClient.EncodePayload(new FindMatchEvent { MatchId = 5, GameServerIP = "127.0.0.1:1", OpponentNickname = "Bo" }) },
                        new PhotonFrame { Kind = PhotonClient.KindEvent, Code = (byte)ClientEventCode.BattleHeroSpawnEvent,
                            Payload = PhotonClient.EncodePayload(spawn) },
                    };
                    foreach (var frame in frames)
                    {
                        var bytes = frame.ToBytes();
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    // Keep the connection open until the client has read everything.
                    stream.ReadByte();
                }
                listener.Stop();
            });
            server.IsBackground = true;
            server.Start();

            var go = new GameObject("photon client");
            try
            {
                var photon = go.AddComponent<PhotonClient>();
                photon.ServerAddress = "127.0.0.1:" + port;
                int mainThread = Thread.CurrentThread.ManagedThreadId;
                var threads = new List<int>();
                bool connected = false;
                ServerResult answerResult = ServerResult.SUCCESS;
                PhotonResponse answer = null;
                var events = new List<PhotonEvent>();
                photon.OnConnectCallback += (r, o) => { connected = true; threads.Add(Thread.CurrentThread.ManagedThreadId); };
                photon.OnResponseCallback += (r, o) => { answerResult = r; answer = (PhotonResponse)o; threads.Add(Thread.CurrentThread.ManagedThreadId); };
                photon.OnEventCallback += (r, o) => { events.Add((PhotonEvent)o); threads.Add(Thread.CurrentThread.ManagedThreadId); };

                // The token travels in the frame next to the JSON-encoded request.
                photon.QueueRequest<AcceptMatchRequest, AcceptMatchResponse>((byte)ClientRequestCode.ACCEPT_MATCH,
                    new AcceptMatchRequest { MatchId = 5 }, "token-1");
                // Queuing the request does not deliver anything to the server on its own: nothing
                // has been received before any frame is pumped.
                Assert.Null(received);

                // Pump until the response and both events have arrived; the connect callback must
                // have fired too, and every callback ran on the test's thread.
                Assert.True(Pump(() => answer != null && events.Count == 2));
                Assert.True(connected);
                Assert.All(threads, t => Assert.Equal(mainThread, t));

                Assert.Equal(PhotonClient.KindRequest, received.Kind);
                Assert.Equal((byte)ClientRequestCode.AcceptMatchRequest, received.Code);
                Assert.Equal("token-1", received.Token);
                Assert.Equal(5, JsonConvert.DeserializeObject<AcceptMatchRequest>(Encoding.UTF8.GetString(received.Payload)).MatchId);

                // The server's MATCH_NOT_FOUND result reaches the callback as its result argument,
                // and the payload is still decoded into the response type.
                Assert.Equal(ServerResult.MATCH_NOT_FOUND, answerResult);
                Assert.Equal(ClientResponseCode.ACCEPT_MATCH, answer.ResponseCode);
                Assert.IsType<AcceptMatchResponse>(answer.Payload);

                Assert.Equal(ClientEventCode.FindMatchEvent, events[0].EventCode);
                var offer = Assert.IsType<FindMatchEvent>(events[0].Payload);
                Assert.Equal(5, offer.MatchId);
                Assert.Equal("Bo", offer.OpponentNickname);

                Assert.Equal(ClientEventCode.BattleHeroSpawnEvent, events[1].EventCode);
                var spawned = Assert.IsType<BattleHeroSpawnSucceedEventArgs>(events[1].Payload);
                // Comparing the JSON forms checks every serialized field of the event without
                // relying on the type's Equals.
                Assert.Equal(JsonConvert.SerializeObject(spawn), JsonConvert.SerializeObject(spawned));
            }
            finally
            {
                UnityEngine.Object.Destroy(go);
                Engine.Step(0.02f);
            }
        }

        #endregion

        #region Replay

        /// <summary>
        /// Every event an IMatch raises, in order, with the battle time it was raised at.
        /// </summary>
        class MatchLog
        {
            /// <summary>
            /// The two lists run in parallel: the same index in each belongs to the same event.
            /// </summary>
            public readonly List<EventArgs> Events = new List<EventArgs>();
            public readonly List<float> Times = new List<float>();

            public MatchLog(IMatch match)
            {
                // Each event has its own args type, so one lambda per event passes its args on to
                // this single handler, which also records the battle time.
                EventHandler<EventArgs> add = (s, e) => { Events.Add(e); Times.Add(match.GetTimeSinceBattleStart()); };
                match.BattleHeroSpawnSucceed += (s, e) => add(s, e);
                match.BattleHeroSpawnFailed += (s, e) => add(s, e);
                match.BattleHeroUpdated += (s, e) => add(s, e);
                match.BattleHeroStateChanged += (s, e) => add(s, e);
                match.BattleReady += (s, e) => add(s, e);
                match.BattleStarted += (s, e) => add(s, e);
                match.BattlePaused += (s, e) => add(s, e);
                match.BattleEnded += (s, e) => add(s, e);
                match.BattleReset += (s, e) => add(s, e);
                match.BattleUpdated += (s, e) => add(s, e);
                match.BattleObjectRemoved += (s, e) => add(s, e);
                match.BattleProjectileSpawned += (s, e) => add(s, e);
                match.BattleProjectileUpdated += (s, e) => add(s, e);
                match.BattleProjectileHit += (s, e) => add(s, e);
                match.BattleTrapSpawned += (s, e) => add(s, e);
                match.BattleTrapUpdated += (s, e) => add(s, e);
                match.BattleEffectApplied += (s, e) => add(s, e);
                match.BattleEffectRemoved += (s, e) => add(s, e);
                match.BattleArtifactHit += (s, e) => add(s, e);
                match.BattleHeroHit += (s, e) => add(s, e);
                match.BattleHeroPlayerIndexChanged += (s, e) => add(s, e);
            }
        }

        [Fact]
        public void ReplayMatch_RaisesASavedReplaysEventsInOrderAtTheirTimes()
        {
            // Record a local match: a knight beats a grunt and breaks its artifact.
            var knight = Fighter(1, 100, -40, -10);
            var grunt = Fighter(2, 60, -15, -10);
            var match = NewMatch(new[] { knight, grunt });
            var recording = new Replay { MapId = 1 };
            // The recorder is hooked to the match before Start, so it sees the events from the
            // very beginning; the players are added after the match has ended.
            recording.Init(match);
            // The health of 30 is checked again at the end, on the replayed match's player 1.
            Start(match, new List<HeroStats> { knight }, new List<HeroStats> { grunt }, health: 30);
            match.Spawn(0, 0, 0, false, default(Vector3D));
            match.Spawn(1, 0, 0, false, default(Vector3D));
            Run(match, 60f);
            recording.AddPlayer(match.Players[0]);
            recording.AddPlayer(match.Players[1]);
            Assert.Equal(MatchStatus.Ended, match.Status);

            // A GUID in the file name keeps separate runs from sharing a file, and the finally
            // block deletes it even when reading fails.
            var path = Path.Combine(Path.GetTempPath(), "priletia-replay-" + Guid.NewGuid().ToString("N") + ".json");
            Replay saved;
            try
            {
                recording.SaveToTextFiles(path);
                saved = Replay.ReadTextReplay(path);
            }
            finally
            {
                File.Delete(path);
            }

            // The replay plays the copy read back from the file, so the save and load round trip
            // is part of what the test covers.
            IMatch replay = new ReplayMatch(saved);
            replay.Init(false, Map(1));
            var log = new MatchLog(replay);

            // Nothing plays until player 1 is ready; then the events of time 0 come at once.
            replay.Ready(0);
            replay.Simulate(Tick);
            Assert.Empty(log.Events);
            replay.Ready(1);
            Assert.Equal(MatchStatus.STARTED, replay.Status);
            Assert.IsType<BattleReadyEventArgs>(log.Events[0]);
            Assert.IsType<BattleStartedEventArgs>(log.Events[1]);

            // The loop stops when the replay closes or after 10000 ticks, whichever comes first;
            // after that, the replay must be in the Ended state.
            for (int i = 0; i < 10000 && replay.Status != MatchStatus.CLOSED; i++)
                replay.Simulate(Tick);
            Assert.Equal(MatchStatus.Ended, replay.Status);

            // Assert.Same shows that the replay raises the loaded event objects themselves, in
            // their saved order; each one is raised at its recorded time or at most one tick
            // later, with 0.001 s added for float error.
            Assert.Equal(saved.Events.Count, log.Events.Count);
            for (int i = 0; i < saved.Events.Count; i++)
            {
                Assert.Same(saved.Events[i], log.Events[i]);
                float recorded = saved.ReplayEntries[i].Time;
                Assert.InRange(log.Times[i], recorded, recorded + Tick + 0.001f);
            }
            // The order of event types must match the live recording, so the file round trip kept
            // every event.
            Assert.Equal(recording.Events.Select(e => e.GetType()), log.Events.Select(e => e.GetType()));
            var ends = log.Events.OfType<BattleEndedEventArgs>().ToList();
            // The knight's player, index 0, must have a Win among the replayed BattleEnded events.
            Assert.Contains(ends, e => e.PlayerIndex == 0 && e.Result == BattleResult.Win);
            Assert.Equal(30, replay.GetPlayer(1).InitialHealth);
        }

        #endregion
    }
}
