using UnityEngine;
using System.Collections.Generic;

public class UIDataViewImageSeq : UIDataView
{
	public bool LoadAllFrames = true;
	public List<Texture2D> ImageSeq = new List<Texture2D>(); //The image list to play
	public Texture2D FirstImage;
	public float FPS = 30; //FPS to play the sequence
	public bool AutoPlay = true; //Whether to auto play when starts
	public bool Loop = true; //Whether the sequence should loop
	public UITexture Texture; //The texture object that the images should be auto assigned to
	public bool FrameSkip; //Whether there are empty frames inside
	
	private bool _play;
	private float _timePerFrame;
	private float _lastFrameUpdate;
	private float _curTime;
	private int _curFrame;

	//-------------------------------
	// overriden method
	//-------------------------------
	protected override void _onAwake()
	{
		// Frame time in seconds, e.g. FPS 30 gives about 0.033s; FrameSkip doubles it to about
		// 0.067s.
		_timePerFrame = 1.0f / FPS;

		if (FrameSkip)
		{
			_timePerFrame *= 2.0f;
		}

		//assign the first texture
		Texture.mainTexture = (Texture2D)ImageSeq[0];
	}
	
	protected override void _onStart()
	{
		if (AutoPlay)
		{
			//start playing right away
			Play();
		}
	}

	protected override void _onUpdate()
	{
		//if not playing, don't bother updating
		if (!_play)
		{
			return;
		}

		// Frames are paced by elapsed game time, so at most one frame advances per update even if
		// several intervals passed.
		_curTime = Time.time;
		float timeDif = _curTime - _lastFrameUpdate;

		//if time since last update is more than time per frame, update frame!
		if (timeDif >= _timePerFrame)
		{
			_lastFrameUpdate = _curTime;
			_updateFrame();
		}
	}

	public void Play()
	{
		_play = true;
	}

	public void Stop()
	{
		_play = false;
	}

	public void Reset()
	{
		_curFrame = 0;
	}

	private void _updateFrame()
	{
		// Frame 0 is shown at wake, so the first update moves straight to frame 1.
		_curFrame++;

		//if the current frame has exceded the total count, reset to 0
		if (_curFrame >= ImageSeq.Count)
		{
			//if we are supposed to loop, reset to frame 0
			if (Loop)
			{
				_curFrame = 0;
			}
			//else, stop playing
			else
			{
				// Without looping the last frame stays on screen and playback stops.
				Stop();
				return;
			}
		}

		//update texture to the current frame
		Texture.mainTexture = (Texture2D)ImageSeq[_curFrame];
	}
}
