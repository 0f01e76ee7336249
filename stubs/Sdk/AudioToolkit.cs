// Stand-in for ClockStone Audio Toolkit (not the real library): AudioController.Play makes an AudioObject that
// "plays" (silently) for a fixed length and then removes itself; the calls are recorded; no sound.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	/// <summary>How long a stand-in sound lasts, in seconds.</summary>
	public const float SoundLength = 1f;

	static readonly List<AudioObject> _playing = new List<AudioObject>();

	public static AudioObject Play(string audioID)
	{
		return Play(audioID, null);
	}

	/// <summary>Plays the sound as a child of parentObj (when given); null for an empty id.</summary>
	public static AudioObject Play(string audioID, Transform parentObj)
	{
		SdkCalls.Record("AudioController", "Play", audioID);
		if (string.IsNullOrEmpty(audioID)) return null;

		GameObject go = new GameObject("AudioObject " + audioID);
		if (parentObj != null)
		{
			go.transform.parent = parentObj;
			go.transform.localPosition = Vector3.zero;
		}
		AudioObject audioObj = go.AddComponent<AudioObject>();
		audioObj.Begin(audioID, SoundLength);
		_playing.Add(audioObj);
		return audioObj;
	}

	/// <summary>Number of sounds with this id still playing.</summary>
	public static int GetPlayingAudioObjectsCount(string audioID, bool includePausedAudio = false)
	{
		int count = 0;
		for (int i = _playing.Count - 1; i >= 0; --i)
		{
			if (_playing[i] == null)
			{
				_playing.RemoveAt(i);
				continue;
			}
			if (_playing[i].audioID == audioID) ++count;
		}
		return count;
	}

	internal static void Stopped(AudioObject audioObj)
	{
		_playing.Remove(audioObj);
	}
}

public class AudioObject : MonoBehaviour
{
	string _audioID;
	float _stopTime;

	public string audioID
	{
		get { return _audioID; }
	}

	internal void Begin(string id, float length)
	{
		_audioID = id;
		_stopTime = Time.time + length;
	}

	/// <summary>Ends the sound after fadeOutLength seconds.</summary>
	public void FadeOut(float fadeOutLength)
	{
		_stopTime = Mathf.Min(_stopTime, Time.time + fadeOutLength);
	}

	void Update()
	{
		if (Time.time >= _stopTime)
		{
			AudioController.Stopped(this);
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		AudioController.Stopped(this);
	}
}
