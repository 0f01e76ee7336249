using System;
using System.Linq;
using GameServer;
using PrileTia.Endgods.Domain.Enum;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// PvP, friend PvP and spectating, each played from the start by example hosts (ServerTestHost.StartHost) against
    /// the stand-in servers: the lobby's matchmaking and the chat, the game server running the battle, its events
    /// reaching every host in the InGame scene. A match ends the quick way the players have: one of them quits.
    /// </summary>
    public class PvpTests : IDisposable
    {
        const string Deck = "UIActionManager.SetFactionAsHeaven\nUIActionManager.SetSelectedDeck [{\"id\":101},{\"id\":102},{\"id\":201},{\"id\":202}]\n";
        const string Battle = "UIActionManager.LoadSceneAsync InGame 4\nwait 3\nInGameManager.LocalPlayerReady\n";
        const string Quit = "UIActionManager.QuitGame\nwait 3\n";

        readonly ServerTestHost _servers = new ServerTestHost();

        public void Dispose()
        {
            _servers.Dispose();
        }

        /// <summary>Hosts started together, each registering a guest of that nickname, logged in with the same deck.</summary>
        ServerTestHost.Host[] Players(params string[] nicknames)
        {
            ServerTestHost.Host[] hosts = nicknames.Select(n => _servers.StartHost()).ToArray();
            for (int i = 0; i < hosts.Length; i++)
                hosts[i].Send("APIManager.RegisterAsGuest {\"nickname\":\"" + nicknames[i] + "\"}\n");
            foreach (ServerTestHost.Host host in hosts)
            {
                host.LogIn("");
                host.Run(Deck);
            }
            return hosts;
        }

        static string Seek(int room)
        {
            return "UIActionManager.SetGameAsPVP\nUIActionManager.SetSelectedStage {\"id\":" + room + "}\nUIActionManager.CanChallengePVP {\"id\":" + room + "}\n" +
                "UIActionManager.CanJoinGame _\nUIActionManager.JoinGame _\n";
        }

        /// <summary>Both seek a match in the room and are offered one (the opponent popup); returns the output marks.</summary>
        static int[] Offered(ServerTestHost.Host a, ServerTestHost.Host b, int room)
        {
            int[] marks = { a.Output.Length, b.Output.Length };
            a.Run(Seek(room) + "wait 1\n");
            a.Send("wait 2\n");
            b.Run(Seek(room) + "wait 2\n");
            a.Join();
            return marks;
        }

        /// <summary>Both accept the offer, connect to the game server and start the battle in the InGame scene.</summary>
        static void Accepted(ServerTestHost.Host a, ServerTestHost.Host b)
        {
            a.Send("UIActionManager.AcceptMatch\nwait 2\n" + Battle);
            b.Run("UIActionManager.AcceptMatch\nwait 2\n" + Battle);
            a.Join();
        }

        [Fact]
        public void RandomMatch_LeftThenRejectedThenAcceptedByBoth_PlayedToAResultWithRewards()
        {
            ServerTestHost.Host[] hosts = Players("Alice", "Bob");
            ServerTestHost.Host alice = hosts[0], bob = hosts[1];

            // Alice leaves matchmaking: Bob, seeking next, is offered no match.
            int aliceMark = alice.Output.Length;
            alice.Run(Seek(2) + "wait 1\nServerManager.LeaveMatchMaking\nwait 1\n");
            bob.Run(Seek(2) + "wait 2\n");
            string left = alice.Output.Substring(aliceMark);
            Assert.Contains("\"comparebool\":true", ServerTestHost.After(left, "UIActionManager.CanChallengePVP"));
            Assert.Contains("PhotonClient::Response LeaveMatchMakingResponse Completed", left);
            Assert.Contains("event 14", ServerTestHost.After(left, "ServerManager.LeaveMatchMaking"));
            Assert.DoesNotContain("popup 21", bob.Output);

            // Alice seeks again and meets Bob, still waiting; she accepts, he rejects: each is told who refused.
            int[] marks = { alice.Output.Length, bob.Output.Length };
            alice.Send(Seek(2) + "wait 2\nUIActionManager.AcceptMatch\nwait 2\n");
            bob.Run("wait 2\nUIActionManager.RejectMatch\nwait 1\n");
            alice.Join();
            string aliceOffer = alice.Output.Substring(marks[0]), bobOffer = bob.Output.Substring(marks[1]);
            Assert.Contains("popup 21 {\"UID\":" + _servers.Account("Bob").UId + ",\"nickname\":\"Bob\"", aliceOffer);
            Assert.Contains("popup 21 {\"UID\":" + _servers.Account("Alice").UId + ",\"nickname\":\"Alice\"", bobOffer);
            Assert.Contains("callback UIActionManager.JoinGame {\"comparebool\":false,\"message\":\"Your opponent declined the battle.\"}", aliceOffer);
            Assert.Contains("callback UIActionManager.JoinGame {\"comparebool\":false,\"message\":\"You declined the battle.\"}", bobOffer);

            // Offered again, both accept: the entrance fee is paid, the battle runs on the game server, Alice quits.
            marks = Offered(alice, bob, 2);
            Accepted(alice, bob);
            alice.Run("UIActionManager.InGameSelectHero {\"id\":101}\nUIActionManager.InGameSelectLane {\"id\":1}\nwait 2\n" + Quit);
            // Bob won in a room with a spin: the client spins by itself, and the result page adds the battle's reward.
            bob.Run("wait 1\nAPIManager.AddBattleReward _\nwait 2\n");
            string aliceMatch = alice.Output.Substring(marks[0]), bobMatch = bob.Output.Substring(marks[1]);
            Assert.Contains("callback UIActionManager.JoinGame {\"comparebool\":true}", aliceMatch);
            Assert.Contains("callback UIActionManager.JoinGame {\"comparebool\":true}", bobMatch);
            // Alice's hero, spawned on the game server, reaches both views.
            Assert.Contains("event 108 uid 0 {\"slotindex\":0}", aliceMatch);
            Assert.Contains("event 108 uid 0 {\"slotindex\":0}", bobMatch);
            Assert.Contains("OnBattleEnd. Lose Reward: Gold, 20, exp: 10", aliceMatch);
            Assert.Contains("OnBattleEnd. Win Reward: Gold, 100, exp: 50", bobMatch);
            Assert.Contains("JoinLobbyOperation::RegisterResult:Completed", ServerTestHost.After(aliceMatch, "UIActionManager.QuitGame"));
            Assert.Contains("SpinBattleRewardResult: Completed\nreward id: ", bobMatch);
            string reward = ServerTestHost.After(bobMatch, "APIManager.AddBattleReward");
            Assert.Contains("callback APIManager.AddBattleReward {\"comparebool\":true}", reward);
            Assert.Contains("JoinLobbyOperation::RegisterResult:Completed", reward);
            Assert.DoesNotContain("ERR ", aliceMatch + bobMatch);

            Account a = _servers.Account("Alice"), b = _servers.Account("Bob");
            lock (_servers.Server.Sync)
            {
                // The room's entrance fee (100 gold) is paid by both; the loser gets 20 gold, the winner 100 and a spin.
                Assert.Equal(1000 - 100 + 20, a.Player.Gold);
                Assert.Equal(new[] { 0, 1 }, new[] { a.Wins, a.Losses });
                Assert.Equal(new[] { 1, 0 }, new[] { b.Wins, b.Losses });
                Assert.Equal(BattleResult.Win, b.LastBattle.Result);
                Assert.True(b.LastBattle.Spun);
                Assert.True(b.Player.Gold > 1000 || b.Player.Gem > 100, "no spin prize");
            }
        }

        [Fact]
        public void FriendMatch_InviteAccepted_BothPlayTheMatchToAResult_ThenTheSeriesEndsForBoth()
        {
            ServerTestHost.Host[] hosts = Players("Alice", "Bob");
            ServerTestHost.Host alice = hosts[0], bob = hosts[1];
            long aliceId = _servers.Account("Alice").UId, bobId = _servers.Account("Bob").UId;
            alice.Run("UIActionManager.AddFriend {\"UID\":" + bobId + "} _\nwait 1\n");
            bob.Run("wait 1\nAPIManager.FriendReqAccept {\"UID\":" + aliceId + "}\nwait 2\n");
            alice.Run("wait 1\n");
            string invite = "UIActionManager.SetGameAsFPVP\nUIActionManager.SetOpponentInfo {\"UID\":" + bobId + ",\"nickname\":\"Bob\"}\n" +
                "UIActionManager.SetSelectedStage {\"id\":1}\nUIActionManager.CanJoinGame _\nUIActionManager.JoinGame _\nwait 1\n";

            int aliceMark = alice.Output.Length, bobMark = bob.Output.Length;
            alice.Run(invite);
            bob.Run("wait 2\nAPIManager.FriendPvpReqAccept {\"UID\":" + aliceId + ",\"RoomID\":1}\nwait 1\n" + Deck + "UIActionManager.JoinGame _\nwait 1\n");
            alice.Send("wait 2\n" + Battle + "UIActionManager.InGameSelectHero {\"id\":101}\nUIActionManager.InGameSelectLane {\"id\":1}\nwait 2\n" + Quit);
            bob.Run("wait 2\n" + Battle + "wait 5\n");
            alice.Join();
            // Alice ends the series: Bob is told and leaves it too.
            alice.Send("APIManager.ResetFriendPVPSeries\nwait 2\n");
            bob.Run("wait 2\n");
            alice.Join();

            string aliceMatch = alice.Output.Substring(aliceMark), bobMatch = bob.Output.Substring(bobMark);
            Assert.Contains("FriendInvitePVPOperation::Request " + bobId + " 1", aliceMatch);
            Assert.Contains("popup 30 {\"UID\":" + aliceId + ",\"RoomID\":1,\"message\":\"Accept the request from player " + aliceId + "?\"", bobMatch);
            Assert.Contains("JoinFriendPvpOperation::Request " + aliceId + " 1", bobMatch);
            Assert.Contains("callback UIActionManager.JoinGame {\"comparebool\":true}", aliceMatch);
            Assert.Contains("callback UIActionManager.JoinGame {\"comparebool\":true}", bobMatch);
            Assert.Contains("event 108 uid 0 {\"slotindex\":0}", bobMatch);
            Assert.Contains("OnBattleEnd. Lose Reward: Gold, 20, exp: 10", aliceMatch);
            Assert.Contains("OnBattleEnd. Win Reward: Gold, 100, exp: 50", bobMatch);
            Assert.DoesNotContain("ERR ", aliceMatch + bobMatch);
            Assert.Contains("event 115", ServerTestHost.After(bobMatch, "wait 5"));
            lock (_servers.Server.Sync)
            {
                Assert.Equal(1, _servers.Account("Bob").Wins);
                Assert.Equal(1000 + 20, _servers.Account("Alice").Player.Gold);
            }
        }

        [Fact]
        public void Spectator_JoiningALiveMatch_SeesItsPlayersDecksSpawnsAndHitsToItsEnd()
        {
            ServerTestHost.Host[] hosts = Players("Alice", "Bob", "Carol");
            ServerTestHost.Host alice = hosts[0], bob = hosts[1], carol = hosts[2];
            long aliceId = _servers.Account("Alice").UId, bobId = _servers.Account("Bob").UId;
            Offered(alice, bob, 1);
            Accepted(alice, bob);
            alice.Run("UIActionManager.InGameSelectHero {\"id\":101}\nUIActionManager.InGameSelectLane {\"id\":1}\nwait 1\n");

            // Carol does what the live-match page does: the list, the players from it, the join, the battle scene.
            int mark = carol.Output.Length;
            carol.Run("UIActionManager.GetLiveMatches {\"id\":1} _\nwait 1\n");
            string list = carol.Output.Substring(mark);
            Assert.Contains("\"matchlist\":[{\"matchid\":1,\"matchmode\":0,\"server\":\"127.0.0.1:" + _servers.Server.Settings.Ports.Game + "\",\"players\":[", list);
            Assert.Contains("\"nickname\":\"Alice\",\"UID\":" + aliceId, list);
            Assert.Contains("\"nickname\":\"Bob\",\"UID\":" + bobId, list);
            carol.Run("UIActionManager.SetGameAsPVP\nUIActionManager.SetSelectedStage {\"id\":1}\n" +
                "UIActionManager.SetPlayerInfo 0 {\"avatarid\":0,\"nickname\":\"Alice\",\"UID\":" + aliceId + ",\"sprite\":\"portrait_0\"} _\n" +
                "UIActionManager.SetPlayerInfo 1 {\"avatarid\":0,\"nickname\":\"Bob\",\"UID\":" + bobId + ",\"sprite\":\"portrait_0\"} _\n" +
                "UIActionManager.JoinMatchAsSpectator {\"server\":\"127.0.0.1:" + _servers.Server.Settings.Ports.Game + "\",\"matchid\":1} _\nwait 1\n" +
                "UIActionManager.LoadSceneAsync InGame 16\nwait 2\n");

            // Bob spawns once Carol watches; the two heroes meet on the lane and fight. Then Alice quits.
            carol.Send("wait 5\nUIActionManager.GetHeroLineupByIndex 1 _\nUIActionManager.GetPlayerInMatchByIndex 1 _\n");
            bob.Run("UIActionManager.InGameSelectHero {\"id\":102}\nUIActionManager.InGameSelectLane {\"id\":1}\nwait 5\n");
            carol.Join();
            alice.Send(Quit);
            carol.Run("wait 3\nUIActionManager.GetMatchResultData _\n");
            alice.Join();

            string watched = carol.Output.Substring(mark);
            Assert.Contains("Warning: InitHeroSpawnInfo 0", watched);
            Assert.Contains("Creating a Spectator match", watched);
            // Sync (42): Alice's hero, spawned before Carol came, is raised as a spawn; Bob's comes as an event.
            string sync = ServerTestHost.After(watched, "UIActionManager.LoadSceneAsync InGame 16");
            Assert.Contains("OnBattleReady", sync);
            Assert.Contains("PhotonClient::Response GetMatchSyncDataRespond Completed\n", sync);
            Assert.Contains("event 108 uid 0 {\"slotindex\":0}", sync.Substring(sync.IndexOf("GetMatchSyncDataRespond")));
            Assert.Contains("event 108 uid 1 {\"slotindex\":1}", ServerTestHost.After(watched, "wait 5"));
            Assert.Contains("{\"sprite\":\"icon_102\",\"recharge\":5.0,\"heroid\":102,\"index\":1}", ServerTestHost.After(watched, "UIActionManager.GetHeroLineupByIndex 1"));
            Assert.Matches("\"curmana\":(?!100)", ServerTestHost.After(watched, "UIActionManager.GetPlayerInMatchByIndex 1"));
            // The end as Alice's side sees it (Bob won), then back to the lobby.
            Assert.Contains("OnBattleEnd. Lose", watched);
            Assert.Contains("JoinLobbyOperation::RegisterResult:Completed", watched);
            string result = ServerTestHost.After(watched, "UIActionManager.GetMatchResultData");
            Assert.Contains("\"winnerindex\":1", result);
            Assert.Matches("\"herodmggiven\":[1-9]", result);
            Assert.Matches("\"herodmgtaken\":[1-9]", result);
            Assert.DoesNotContain("ERR ", watched);
        }
    }
}
