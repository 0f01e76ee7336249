using System;
using System.Linq;
using GameServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileTia.Endgods.Domain;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// A boss fight played from the start by the example host against the stand-in servers, with recording on, then
    /// its replay file played back in the InGame scene. One run of the host serves both tests.
    /// </summary>
    public sealed class BossFightRun : IDisposable
    {
        public readonly ServerTestHost Env = new ServerTestHost();
        /// <summary>What the host printed up to the replay, and from the replay on.</summary>
        public readonly string Fight;
        public readonly string Replay;

        public BossFightRun()
        {
            // Other players have fought the boss down to its last 50 points, so one fight of half a minute kills it.
            lock (Env.Server.Sync)
                Env.Server.Bosses.Single(b => b.BossId == 1).CurHealth = 50;
            ServerTestHost.Host host = Env.Guest("Tester");
            host.Run("UIActionManager.SetFactionAsHeaven\n" +
                "UIActionManager.SetSelectedDeck [{\"id\":101},{\"id\":102},{\"id\":201},{\"id\":202}]\n" +
                "UIActionManager.SetReplayRecording\n" +
                "UIActionManager.SetGameAsBossFight\n" +
                "UIActionManager.GetBossList _\nwait 1\n");
            // The boss list's row, as the list item hands it on.
            string list = host.Output.Split('\n').Single(l => l.StartsWith("callback UIActionManager.GetBossList "));
            string row = JObject.Parse(list.Substring(list.IndexOf('{')))["list"][0].ToString(Formatting.None);
            host.Run("UIActionManager.SetSelectedBoss " + row + "\n" +
                "UIActionManager.SetSelectedStage {\"id\":1}\n" +
                "UIActionManager.CanJoinGame _\n" +
                "UIActionManager.JoinGame _\nwait 1\n" +
                "UIActionManager.LoadSceneAsync InGame 4\nwait 2\n" +
                "UIActionManager.SetPlayerInfo 0 {\"nickname\":\"Tester\",\"sprite\":\"\"} _\n" +
                "UIActionManager.SetPlayerInfo 1 {\"nickname\":\"Titan\",\"sprite\":\"\"} _\n" +
                "InGameManager.LocalPlayerReady\n" +
                "UIActionManager.ActivateAI\n");
            string tap = "UIActionManager.InGameSelectCombo {\"id\":1}\nUIActionManager.InGameSelectLane {\"id\":1}\n" +
                string.Concat(new[] { 101, 102, 201, 202 }.Select(hero =>
                    "UIActionManager.InGameSelectHero {\"id\":" + hero + "}\nUIActionManager.InGameSelectLane {\"id\":1}\n"));
            PlayToTheEnd(host, tap, 0);
            host.Run("wait 2\nUIActionManager.GetMatchResultData _\nUIActionManager.ExitBattle\n" +
                "UIActionManager.GetBossLeaderboard {\"id\":1} _\nwait 2\nUIActionManager.GetReplayFiles _\n");
            Fight = host.Output;

            // The replay list's first file, played back; with no list (no recording) there is nothing to play.
            string files = Fight.Split('\n').SingleOrDefault(l => l.StartsWith("callback UIActionManager.GetReplayFiles "));
            Replay = "";
            if (files == null)
                return;
            string file = (string)JObject.Parse(files.Substring(files.IndexOf('{')))["replaydata"][0]["filename"];
            host.Run("UIActionManager.ReplayMatch {\"filename\":\"" + file + "\"} _\n");
            PlayToTheEnd(host, "", Fight.Length);
            host.Run("wait 2\nUIActionManager.GetMatchResultData _\n");
            Replay = host.Output.Substring(Fight.Length);
        }

        /// <summary>Runs these lines and a second of frames until the battle has ended since that point of the output.</summary>
        static void PlayToTheEnd(ServerTestHost.Host host, string lines, int from)
        {
            for (int i = 0; i < 120 && !host.Output.Substring(from).Contains("OnBattleEnd."); i++)
                host.Run(lines + "wait 1\n");
        }

        public void Dispose()
        {
            Env.Dispose();
        }
    }

    public class BossReplayTests : IClassFixture<BossFightRun>
    {
        readonly BossFightRun _run;

        public BossReplayTests(BossFightRun run)
        {
            _run = run;
        }

        /// <summary>The battle page's statistics that GetMatchResultData printed in this part of the output.</summary>
        static JObject Statistics(string output)
        {
            string printed = ServerTestHost.After(output, "UIActionManager.GetMatchResultData");
            return JObject.Parse(printed.Split('\n').Single(l => l.StartsWith("= ")).Substring(2));
        }

        [Fact]
        public void BossFight_PlayedFromTheStartToItsEnd_EndBossFightCountsTheDamageOnTheServer()
        {
            string fight = _run.Fight;
            Assert.Contains("Server::StartBossFight", fight);
            Assert.Contains("callback UIActionManager.JoinGame {\"comparebool\":true}", fight);
            Assert.Contains("battle ended: Win", fight);
            Assert.Contains("Server::EndBossFight", fight);
            Assert.Contains("\"damage\":50", ServerTestHost.After(fight, "UIActionManager.GetBossLeaderboard"));
            Assert.DoesNotContain("Exception", fight);

            lock (_run.Env.Server.Sync)
            {
                long uid = _run.Env.Server.Accounts.Values.Single().UId;
                BossInfo boss = _run.Env.Server.Bosses.Single(b => b.BossId == 1);
                Assert.Equal(0, boss.CurHealth);
                Assert.Equal(BossStatus.Dead, boss.Status);
                Assert.Equal(uid, boss.KillerUid);
                BossScore score = _run.Env.Server.BossScores[1][uid];
                Assert.Equal(50, score.Damage);
                Assert.Equal(1, score.Matches);
            }
        }

        [Fact]
        public void RecordedBattle_PlayedBackFromItsFile_EndsWithTheSameStatistics()
        {
            Assert.Contains("Saving replay file to ", _run.Fight);
            Assert.Contains("{\"replaydata\":[{\"filename\":\"replay_Tester_Titan_", _run.Fight);
            string replay = _run.Replay;
            Assert.Contains("REPLAYING MATCH", replay);
            Assert.Contains("battle ended: Win", replay);
            // The replay is not reported to the server, nor recorded again.
            Assert.DoesNotContain("Server::EndBossFight", replay);
            Assert.DoesNotContain("Saving replay file", replay);
            Assert.DoesNotContain("Exception", replay);

            // The replay's player rows take their portraits from the file; everything else is the fight's.
            JObject fought = Statistics(_run.Fight);
            JObject replayed = Statistics(replay);
            foreach (JObject player in fought["playerstats"].Concat(replayed["playerstats"]))
                player.Remove("sprite");
            Assert.Equal(fought.ToString(), replayed.ToString());
        }
    }
}
