using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GameServer;
using Xunit;

namespace PrileTia.Tests
{
    /// <summary>
    /// The stand-in servers of stubs/GameServer started in the test on free loopback ports, and the example host run
    /// against them in its own process. The host reads a copy of the client's Resources folder whose local.game.config
    /// names those ports, and reaches the CDN's host names (ConfigManager's fixed URLs) through PRILETIA_HOSTS, as a
    /// device's hosts file would. Every run keeps the same data folder (PlayerPrefs, bundle cache, videos).
    /// </summary>
    public sealed class ServerTestHost : IDisposable
    {
        public readonly string Resources = Path.Combine(Path.GetTempPath(), "priletia-res-" + Guid.NewGuid().ToString("N"));
        public readonly string Data = Path.Combine(Path.GetTempPath(), "priletia-data-" + Guid.NewGuid().ToString("N"));
        public readonly Server Server;
        /// <summary>More settings for the host process (e.g. the sign-in stand-ins' accounts).</summary>
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();
        readonly string _hosts;
        readonly List<Host> _started = new List<Host>();

        /// <param name="configure">Changes to the server's settings before it starts.</param>
        public ServerTestHost(Action<Settings> configure = null)
        {
            string root = new DirectoryInfo(AppContext.BaseDirectory).FullName;
            while (!Directory.Exists(Path.Combine(root, "002_PrileTia", "Resources")))
                root = Directory.GetParent(root).FullName;
            Copy(Path.Combine(root, "002_PrileTia", "Resources"), Resources);

            Settings settings = Settings.Load(Path.Combine(root, "stubs", "GameServer", "server.settings.json"));
            int[] ports = FreePorts(5);
            string configFile = Path.Combine(Resources, "local.game.config.txt");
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
            _hosts = string.Join(",", new string[] { ConfigManager.S3URL, ConfigManager.CONFIG_URL, ConfigManager.VID_URL }
                .Select(url => new Uri(url).Host).Distinct().Select(host => host + "=127.0.0.1:" + ports[0]));
            if (configure != null)
                configure(settings);
            Server = new Server(settings);
            Server.Start();
        }

        public void Dispose()
        {
            foreach (Host host in _started)
                host.Dispose();
            Server.Stop();
            Directory.Delete(Resources, true);
            if (Directory.Exists(Data))
                Directory.Delete(Data, true);
        }

        /// <summary>Sets a key of the client's local.game.config (in the copy the host reads).</summary>
        public void SetConfig(string key, string value)
        {
            string configFile = Path.Combine(Resources, "local.game.config.txt");
            string text = File.ReadAllText(configFile);
            Regex entry = new Regex("^" + key + "=[^;\r\n]*;", RegexOptions.Multiline);
            Assert.Matches(entry, text);
            File.WriteAllText(configFile, entry.Replace(text, key + "=" + value + ";"));
        }

        /// <summary>Runs the example host with these lines; it must end with exit code 0.</summary>
        public string Run(string input)
        {
            int exitCode;
            string output = Run(input, out exitCode);
            Assert.True(exitCode == 0, "exit code " + exitCode + ":\n" + output);
            return output;
        }

        public string Run(string input, out int exitCode)
        {
            using (Process process = Process.Start(StartInfo(Data)))
            {
                process.ErrorDataReceived += delegate { };
                process.BeginErrorReadLine();
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }

        /// <summary>The example host's process against these servers, with that data folder, its input and output redirected.</summary>
        public ProcessStartInfo StartInfo(string data)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "PrileTia.Example.dll") + "\"");
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.UseShellExecute = false;
            info.Environment["PRILETIA_DATA"] = data;
            info.Environment["PRILETIA_RESOURCES"] = Resources;
            info.Environment["PRILETIA_HOSTS"] = _hosts;
            foreach (KeyValuePair<string, string> setting in Environment)
                info.Environment[setting.Key] = setting.Value;
            return info;
        }

        /// <summary>Starts an example host against these servers, with its own data folder, fed line by line.</summary>
        public Host StartHost()
        {
            string data = Path.Combine(Path.GetTempPath(), "priletia-host-" + Guid.NewGuid().ToString("N"));
            Host host = new Host(StartInfo(data), data);
            _started.Add(host);
            return host;
        }

        /// <summary>Starts an example host and logs it in as a new guest of that nickname.</summary>
        public Host Guest(string nickname)
        {
            Host host = StartHost();
            host.LogIn("APIManager.RegisterAsGuest {\"nickname\":\"" + nickname + "\"}\n");
            return host;
        }

        /// <summary>The one account of that nickname.</summary>
        public Account Account(string nickname)
        {
            lock (Server.Sync)
                return Server.Accounts.Values.Single(a => a.Profile.Nickname == nickname);
        }

        /// <summary>The server's only account.</summary>
        public Account OnlyAccount()
        {
            lock (Server.Sync)
                return Assert.Single(Server.Accounts.Values);
        }

        /// <summary>The output of one command line, up to the next one.</summary>
        public static string After(string output, string command)
        {
            int start = output.IndexOf("> " + command);
            Assert.True(start >= 0, "no output for " + command);
            int end = output.IndexOf("\n> ", start + 2);
            while (end >= 0 && output.Substring(end + 3).StartsWith("wait"))
                end = output.IndexOf("\n> ", end + 3);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>The output of each command line that starts so, up to the next line (waits included), in order.</summary>
        public static string[] Each(string output, string command)
        {
            string[] parts = output.Split(new string[] { "\n> " }, StringSplitOptions.None);
            List<string> found = new List<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                if (!parts[i].StartsWith(command))
                    continue;
                string text = parts[i];
                for (int j = i + 1; j < parts.Length && parts[j].StartsWith("wait"); j++)
                    text += "\n> " + parts[j];
                found.Add(text);
            }
            return found.ToArray();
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

        /// <summary>An example host process; Run sends lines and returns once it has run them all.</summary>
        public sealed class Host : IDisposable
        {
            readonly Process _process;
            readonly string _data;
            readonly StringBuilder _output = new StringBuilder();
            int _done;
            int _sent;

            public Host(ProcessStartInfo info, string data)
            {
                _data = data;
                _process = Process.Start(info);
                // The game's errors and exceptions (the engine stand-in writes them to stderr) are kept too, marked.
                _process.ErrorDataReceived += delegate (object sender, DataReceivedEventArgs e)
                {
                    if (e.Data != null)
                        lock (_output)
                            _output.Append("ERR ").Append(e.Data).Append('\n');
                };
                _process.OutputDataReceived += delegate (object sender, DataReceivedEventArgs e)
                {
                    if (e.Data == null)
                        return;
                    lock (_output)
                    {
                        _output.Append(e.Data).Append('\n');
                        if (e.Data == "> wait 0")
                            _done++;
                    }
                };
                _process.BeginErrorReadLine();
                _process.BeginOutputReadLine();
            }

            public string Output
            {
                get { lock (_output) return _output.ToString(); }
            }

            public void Run(string lines)
            {
                Send(lines);
                Join();
            }

            /// <summary>Runs the login line, then frames until the player is logged in and a little more.</summary>
            public void LogIn(string line)
            {
                Run(line);
                for (int i = 0; i < 120 && !Output.Contains("DONE LOGIN"); i++)
                    Run("wait 0.5\n");
                Assert.Contains("DONE LOGIN", Output);
                Run("wait 2\n");
            }

            public void Send(string lines)
            {
                _sent++;
                _process.StandardInput.Write(lines + "wait 0\n");
                _process.StandardInput.Flush();
            }

            public void Join()
            {
                DateTime end = DateTime.UtcNow.AddSeconds(90);
                while (DateTime.UtcNow < end)
                {
                    lock (_output)
                        if (_done >= _sent)
                            return;
                    Thread.Sleep(50);
                }
                Assert.Fail("the host did not run its lines in time:\n" + Output);
            }

            public void Dispose()
            {
                _process.StandardInput.Close();
                if (!_process.WaitForExit(20000))
                    _process.Kill();
                _process.Dispose();
                if (Directory.Exists(_data))
                    Directory.Delete(_data, true);
            }
        }
    }
}
