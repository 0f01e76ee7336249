using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GameServer;
using PrileTia.Endgods.UserType;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The client's login chains through its own network layer (WebClientJson, PhotonClient, the chat client), as the
    /// example host runs them in its own process, against the stand-in servers of stubs/GameServer started here on free
    /// ports (the copy of the Resources folder the host reads gets those ports in its local.game.config).
    /// </summary>
    public class ServerLoginTests : IDisposable
    {
        readonly string _resources = Path.Combine(Path.GetTempPath(), "priletia-res-" + Guid.NewGuid().ToString("N"));
        readonly string _data = Path.Combine(Path.GetTempPath(), "priletia-login-" + Guid.NewGuid().ToString("N"));
        readonly Server _server;

        public ServerLoginTests()
        {
            string root = new DirectoryInfo(AppContext.BaseDirectory).FullName;
            while (!Directory.Exists(Path.Combine(root, "002_PrileTia", "Resources")))
                root = Directory.GetParent(root).FullName;
            Copy(Path.Combine(root, "002_PrileTia", "Resources"), _resources);

            Settings settings = Settings.Load(Path.Combine(root, "stubs", "GameServer", "server.settings.json"));
            settings.Resources = _resources;
            int[] ports = FreePorts(5);
            string configFile = Path.Combine(_resources, "local.game.config.txt");
            File.WriteAllText(configFile, File.ReadAllText(configFile)
                .Replace(":" + settings.Ports.Web, ":" + ports[0]).Replace(":" + settings.Ports.Leaderboard, ":" + ports[1])
                .Replace(":" + settings.Ports.Lobby, ":" + ports[2]).Replace(":" + settings.Ports.Game, ":" + ports[3])
                .Replace(":" + settings.Ports.Chat, ":" + ports[4]));
            settings.Ports.Web = ports[0];
            settings.Ports.Leaderboard = ports[1];
            settings.Ports.Lobby = ports[2];
            settings.Ports.Game = ports[3];
            settings.Ports.Chat = ports[4];
            settings.GameServerAddress = "127.0.0.1:" + ports[3];
            _server = new Server(settings);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(_resources, true);
            if (Directory.Exists(_data))
                Directory.Delete(_data, true);
        }

        static int[] FreePorts(int count)
        {
            TcpListener[] listeners = new TcpListener[count];
            for (int i = 0; i < count; i++)
            {
                listeners[i] = new TcpListener(IPAddress.Loopback, 0);
                listeners[i].Start();
            }
            int[] ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
            foreach (TcpListener listener in listeners)
                listener.Stop();
            return ports;
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>Runs the example host with these lines; every run of a test keeps the same data folder (PlayerPrefs).</summary>
        string Run(string input)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "PrileTia.Example.dll") + "\"");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.UseShellExecute = false;
            info.Environment["PRILETIA_DATA"] = _data;
            info.Environment["PRILETIA_RESOURCES"] = _resources;
            using (Process process = Process.Start(info))
            {
                process.ErrorDataReceived += delegate { };
                process.BeginErrorReadLine();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>The output of one command line, up to the next one.</summary>
        static string After(string output, string command)
        {
            int start = output.IndexOf("> " + command);
            Assert.True(start >= 0, "no output for " + command);
            int end = output.IndexOf("\n> ", start + 2);
            while (end >= 0 && output.Substring(end + 3).StartsWith("wait"))
                end = output.IndexOf("\n> ", end + 3);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        Account OnlyAccount()
        {
            lock (_server.Sync)
            {
                Assert.Single(_server.Accounts);
                return _server.Accounts.Values.First();
            }
        }

        [Fact]
        public void GuestRegister_LogsInToLobbyAndChatAndGetsPlayerData_ThenAutoLoginBringsItBack()
        {
            string output = Run("APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\nwait 4\n");

            Assert.Contains("JoinLobbyOperation::RegisterResult", output);
            Assert.Contains("GetPlayerInfo Okay", output);
            Assert.Contains("GetGameInfo Okay", output);
            Assert.Contains("GetHistoryRecord Okay", output);
            Assert.Contains("GetAccountInfoResult::SUCCESS", output);
            Assert.Contains("DONE LOGIN", output);
            Account account = OnlyAccount();
            Assert.Equal(AccountType.GuestAccount, account.Type);
            Assert.Equal("Tester", account.Profile.Nickname);

            output = Run("APIManager.AutoLogin _\nwait 4\n");

            Assert.Contains("LoginGuestOperation::Request", output);
            Assert.Contains("callback APIManager.AutoLogin {\"comparebool\":true", output);
            Assert.Contains("GetPlayerInfo Okay", output);
            Assert.Same(account, OnlyAccount());
        }

        [Fact]
        public void GuestUpgrade_ThenUsernameLogin_RefusesAWrongPassword()
        {
            string output = Run(
                "APIManager.RegisterAsGuest {\"nickname\":\"Tester\"}\nwait 4\n" +
                "APIManager.Register {\"username\":\"tester1\",\"password\":\"secret1\",\"email\":\"t1@example.org\"}\nwait 3\n" +
                "APIManager.Logout {}\nwait 1\n" +
                "APIManager.Login {\"username\":\"tester1\",\"password\":\"wrong12\"}\nwait 3\n" +
                "APIManager.Login {\"username\":\"tester1\",\"password\":\"secret1\"}\nwait 4\n");

            Assert.Contains("UpgradeGuestOperation::Request", After(output, "APIManager.Register {"));
            Account account = OnlyAccount();
            Assert.Equal(AccountType.ActualAccount, account.Type);
            Assert.Equal("tester1", account.Username);
            Assert.Equal("t1@example.org", account.Email);
            Assert.DoesNotContain("DONE LOGIN", After(output, "APIManager.Login {\"username\":\"tester1\",\"password\":\"wrong12\"}"));
            string login = After(output, "APIManager.Login {\"username\":\"tester1\",\"password\":\"secret1\"}");
            Assert.Contains("JoinLobbyOperation::RegisterResult", login);
            Assert.Contains("GetPlayerInfo Okay", login);
            Assert.Contains("DONE LOGIN", login);
        }
    }
}
