// Stand-in for the game's servers (not the real server): the CDN, the content files the client's
// AppLoader_Bundle fetches. Files are found by name whatever folder the client's URLs put them in.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace GameServer
{
	public class Cdn
	{
		private readonly Server _server;

		public Cdn(Server server)
		{
			_server = server;
		}

		private ContentSettings Content
		{
			get { return _server.Settings.Content; }
		}

		/// <summary>The content of a file name; null when there is no such file.</summary>
		public byte[] Get(string name)
		{
			switch (name)
			{
			case "endgods_server.txt":
				return Text("server_active:" + (Content.ServerActive ? "true" : "false") + (string.IsNullOrEmpty(Content.Message) ? "" : ";message:" + Content.Message));
			case "endgods_vid.txt":
				return Text(string.Join(";", Content.Videos.Select(v => v.Key + "," + v.Value)));
			case "endgods_bundle.txt":
				return Text(BundleList(Content.Build));
			case "endgods_bundle_unreleased.txt":
				return Text(BundleList(Content.UnreleasedBuild));
			}
			string stem = Path.GetFileNameWithoutExtension(name);
			if (name.EndsWith(".unity3d"))
			{
				BundleSettings bundle = Content.Bundles.FirstOrDefault(b => b.Name == stem);
				return bundle != null ? Bundle(bundle) : null;
			}
			if (Content.Videos.ContainsKey(stem))
			{
				// No video is shipped: the client only stores the file.
				return Encoding.ASCII.GetBytes("OggS stand-in video " + stem);
			}
			return null;
		}

		private static byte[] Text(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		/// <summary>"[build=N];[version=N];[size=N];name,version,loadOnStart,size,crc;..." (crc 0: not checked).</summary>
		private string BundleList(int build)
		{
			List<string> entries = new List<string>();
			int total = 0;
			foreach (BundleSettings bundle in Content.Bundles)
			{
				int size = Bundle(bundle).Length;
				total += size;
				entries.Add(bundle.Name + "," + bundle.Version + "," + (bundle.LoadOnStart ? "true" : "false") + "," + size + ",0");
			}
			return "[build=" + build + "];[version=" + Content.BundleVersion + "];[size=" + total + "];" + string.Join(";", entries);
		}

		/// <summary>The bundle as the UnityEngine stand-in reads one: a zip of its assets, each under its file name.</summary>
		public byte[] Bundle(BundleSettings bundle)
		{
			MemoryStream stream = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
			{
				HashSet<string> added = new HashSet<string>();
				foreach (string spec in bundle.Files)
				{
					if (spec == "@config")
					{
						Add(zip, added, "game.config", Text(Content.GameConfig ?? ""));
						continue;
					}
					foreach (string file in Files(spec))
					{
						Add(zip, added, Path.GetFileName(file), File.ReadAllBytes(file));
					}
				}
			}
			return stream.ToArray();
		}

		private IEnumerable<string> Files(string spec)
		{
			GameData data = _server.Data;
			if (spec == "@repo")
			{
				return data.Repos.Select(r => data.Resolve(r.Path)).Where(f => f != null);
			}
			string folder = Path.Combine(data.Root, spec);
			if (Directory.Exists(folder))
			{
				return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f);
			}
			string file = data.Resolve(spec);
			return file != null ? new string[] { file } : new string[0];
		}

		private static void Add(ZipArchive zip, HashSet<string> added, string name, byte[] bytes)
		{
			if (!added.Add(name))
			{
				return;
			}
			using (Stream entry = zip.CreateEntry(name).Open())
			{
				entry.Write(bytes, 0, bytes.Length);
			}
		}
	}
}
