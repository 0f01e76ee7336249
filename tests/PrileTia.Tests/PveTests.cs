using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GameServer;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// A PvE campaign level against the AI, played from the program's start to its end by the example host in its own
    /// process, against the stand-in servers of stubs/GameServer started here on free ports: login, deck and stage, the
    /// InGame scene, the AI's behaviour tree from the shipped AI data, the battle to a winner, the reward saved.
    /// </summary>
    public class PveTests : IDisposable
    {
        readonly ServerTestHost _host = new ServerTestHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// Runs the example host: the setup lines, then, once a second, the battle page's taps (every hero and combo of
        /// the deck on the middle lane: a tap the mana or a cooldown refuses does nothing) until the level has ended or
        /// the time runs out, then the closing lines. Returns everything the host printed.
        /// </summary>
        string Play(string setup, string tap, string closing, string endLine, int seconds)
        {
            StringBuilder output = new StringBuilder();
            using (Process process = Process.Start(_host.StartInfo(_host.Data)))
            {
                process.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += delegate { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.StandardInput.Write(setup);
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                int taps = 0;
                while (DateTime.UtcNow < end && !Printed(output, endLine))
                {
                    // At most two ticks wait in the host's input, so the taps stop soon after the end.
                    if (Count(output, "> wait 1\n") >= taps - 1)
                    {
                        process.StandardInput.Write(tap + "wait 1\n");
                        process.StandardInput.Flush();
                        taps++;
                    }
                    Thread.Sleep(100);
                }
                process.StandardInput.Write(closing);
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(60000), "the host did not exit");
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            return output.ToString().Replace("\r\n", "\n");
        }

        static bool Printed(StringBuilder output, string line)
        {
            lock (output)
                return output.ToString().Contains(line);
        }

        static int Count(StringBuilder output, string line)
        {
            string text;
            lock (output)
                text = output.ToString().Replace("\r\n", "\n");
            int count = 0;
            for (int i = text.IndexOf(line); i >= 0; i = text.IndexOf(line, i + 1))
                count++;
            return count;
        }

        /// <summary>The output of the last run of one command line, up to the next one.</summary>
        static string After(string output, string command)
        {
            int start = output.LastIndexOf("> " + command);
            Assert.True(start >= 0, "no output for " + command);
            int end = output.IndexOf("\n> ", start + 2);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        [Fact]
        public void CampaignLevel_PlayedAgainstTheAIToAWin_SavesTheCompletedStageAndItsReward()
        {
            string setup =
                "APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\nwait 4\n" +
                "UIActionManager.SetFactionAsHeaven\n" +
                "UIActionManager.SetSelectedDeck [{\"id\":101},{\"id\":102},{\"id\":201},{\"id\":202}]\n" +
                "UIActionManager.SetGameAsLocal\n" +
                "UIActionManager.SetSelectedStage {\"id\":1}\n" +
                "UIActionManager.CanJoinGame _\n" +
                "UIActionManager.JoinGame _\n" +
                "UIActionManager.LoadSceneAsync InGame 4\nwait 2\n" +
                "UIActionManager.SetPlayerInfo 0 {\"nickname\":\"Tester\",\"sprite\":\"\"} _\n" +
                "UIActionManager.SetPlayerInfo 1 {\"nickname\":\"Imp King\",\"sprite\":\"\"} _\n" +
                "InGameManager.LocalPlayerReady\n" +
                "UIActionManager.ActivateAI\n";
            string tap =
                "UIActionManager.InGameSelectCombo {\"id\":1}\nUIActionManager.InGameSelectLane {\"id\":1}\n" +
                "UIActionManager.InGameSelectCombo {\"id\":2}\nUIActionManager.InGameSelectLane {\"id\":1}\n" +
                string.Concat(new[] { 101, 102, 201, 202 }.Select(hero =>
                    "UIActionManager.InGameSelectHero {\"id\":" + hero + "}\nUIActionManager.InGameSelectLane {\"id\":1}\n"));
            string closing = "wait 2\nUIActionManager.GetMatchResultData _\nUIActionManager.ExitBattle\nUIActionManager.CanJoinGame _\n";

            string output = Play(setup, tap, closing, "SaveCompletedPVELevelResponse", 150);

            Assert.Contains("callback UIActionManager.JoinGame {\"comparebool\":true}", output);
            Assert.Contains("OnBattleReady", output);
            Assert.Contains("AI activate", output);
            // The AI's tree spawned its own heroes: the spawn events of player 1.
            Assert.Contains("event 108 uid 1 ", output);
            Assert.Contains("battle ended: Win", output);
            Assert.Contains("CompletePVELevel: 1", output);
            Assert.Contains("PhotonClient::Response SaveCompletedPVELevelResponse Completed", output);
            Assert.Contains("\"winnerindex\":0", After(output, "UIActionManager.GetMatchResultData"));
            Assert.DoesNotContain("error", After(output, "UIActionManager.ExitBattle"));
            Assert.Contains("\"comparebool\":false", After(output, "UIActionManager.CanJoinGame"));
            Assert.DoesNotContain("Exception", output);

            lock (_host.Server.Sync)
            {
                GameServer.Account account = _host.Server.Accounts.Values.Single();
                Assert.Equal(1, account.History.CompletedHeavenStage["1"]);
                // The level's first-time reward (Level.json, stage 1: exp 100).
                Assert.Equal(100, account.History.HeavenExp);
            }
        }
    }
}
