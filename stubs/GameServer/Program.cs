// Stand-in for the game's servers (not the real server): the console program that starts every part
// (CDN and account web API, leaderboard web API, Photon lobby and game server, chat) on the
// addresses of its settings file.
using System;
using System.IO;
using System.Threading;
using GameServer.Chat;

namespace GameServer
{
	public partial class Server
	{
		public ChatServer Chat;
		public PhotonServer Photon;
		public Lobby Lobby;
		public GameRooms Rooms;
		public WebApi Web;
		public Cdn Cdn;
		private HttpServer _web;
		private HttpServer _leaderboard;

		public void Start()
		{
			Web = new WebApi(this);
			Cdn = new Cdn(this);
			Lobby = new Lobby(this);
			Rooms = new GameRooms(this);
			Chat = new ChatServer(Settings.Host, Settings.Ports.Chat);
			Chat.Start();
			_web = new HttpServer(this, Settings.Ports.Web);
			_web.Start();
			if (Settings.Ports.Leaderboard != Settings.Ports.Web)
			{
				_leaderboard = new HttpServer(this, Settings.Ports.Leaderboard);
				_leaderboard.Start();
			}
			Photon = new PhotonServer(this);
			Photon.Start();
		}

		public void Stop()
		{
			Photon.Stop();
			_web.Stop();
			if (_leaderboard != null)
			{
				_leaderboard.Stop();
			}
			Chat.Stop();
		}
	}

	public static class Program
	{
		/// <summary>
		/// Arguments: the settings file (default: server.settings.json of this project, found from
		/// the working folder or the program's folder upwards). Runs until "quit" on the input, or
		/// until the process is stopped.
		/// </summary>
		public static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : FindSettings();
			if (file == null || !File.Exists(file))
			{
				Console.Error.WriteLine("GameServer: settings file not found (give its path as the argument)");
				return 1;
			}
			Server server = new Server(Settings.Load(file));
			server.Start();
			PortSettings ports = server.Settings.Ports;
			Console.WriteLine("GameServer ready on " + server.Settings.Host + ": web+cdn " + ports.Web + ", leaderboard " + ports.Leaderboard
				+ ", lobby " + ports.Lobby + ", game " + ports.Game + ", chat " + ports.Chat);

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e) { e.Cancel = true; stop.Set(); };
			Thread input = new Thread(delegate ()
			{
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					if (line.Trim() == "quit")
					{
						stop.Set();
						return;
					}
				}
			});
			input.IsBackground = true;
			input.Start();
			stop.WaitOne();
			server.Stop();
			return 0;
		}

		private static string FindSettings()
		{
			foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					foreach (string candidate in new string[] { Path.Combine(dir.FullName, "server.settings.json"), Path.Combine(dir.FullName, "stubs", "GameServer", "server.settings.json") })
					{
						if (File.Exists(candidate))
						{
							return candidate;
						}
					}
				}
			}
			return null;
		}
	}
}
