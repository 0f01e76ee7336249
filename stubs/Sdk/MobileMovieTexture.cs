// Stand-in for Mobile Movie Texture (not the real library): keeps the movie path, has a context once the path names
// a file it can open, and records Play/Stop in SdkCalls.Log; no video is decoded or shown.
using UnityEngine;

namespace MMT
{
	public class MobileMovieTexture : MonoBehaviour
	{
		string _path;
		bool _absolutePath;
		bool _playing;

		public string Path
		{
			get { return _path; }
			set { _path = value; }
		}

		public bool AbsolutePath
		{
			get { return _absolutePath; }
			set { _absolutePath = value; }
		}

		/// <summary>True when a path is set (and, for an absolute path, the file exists).</summary>
		public bool HaveContext
		{
			get { return !string.IsNullOrEmpty(_path) && (!_absolutePath || System.IO.File.Exists(_path)); }
		}

		public void Play()
		{
			SdkCalls.Record("MobileMovieTexture", "Play", _path);
			_playing = true;
		}

		public void Stop()
		{
			SdkCalls.Record("MobileMovieTexture", "Stop", _path);
			_playing = false;
		}
	}
}
