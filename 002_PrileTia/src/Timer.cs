using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A countdown run by the frame loop. TimerVal is the time left, from Length down to 0; the update
/// callback gets it every frame while the timer runs, and the done callback gets the timer when
/// it reaches 0. A repeating timer then starts the next cycle at once, for repeatCount cycles or,
/// with 0, until stopped. A timer that ignores time scale counts real seconds (UI countdowns);
/// the others count game seconds (battle cooldowns).
/// </summary>
public class Timer
{
	static List<Timer> _activeTimers = new List<Timer>();
	static TimerUpdater _updater;

	float _length;
	bool _repeat;
	int _repeatCount;
	int _cycles;
	bool _ignoreTimeScale;
	bool _isActive;
	bool _destroyed;
	float _timerVal;
	Action<Timer> _onComplete;
	Action<float> _onUpdate;

	public Timer(float length, bool repeat, int repeatCount, bool ignoreTimeScale, Action<Timer> onComplete, Action<float> onUpdate)
	{
		_length = length;
		_repeat = repeat;
		_repeatCount = repeatCount;
		_ignoreTimeScale = ignoreTimeScale;
		_onComplete = onComplete;
		_onUpdate = onUpdate;
		_timerVal = length;
	}

	public bool IsActive
	{
		get { return _isActive; }
	}

	public float Length
	{
		get { return _length; }
	}

	public float TimerVal
	{
		get { return _timerVal; }
	}

	/// <summary>
	/// Resumes from the time left; a timer that has run out starts again from Length.
	/// </summary>
	public void Start()
	{
		if (_timerVal <= 0f)
			_timerVal = _length;
		_run();
	}

	/// <summary>
	/// Starts with offset seconds left, for a countdown that is already under way.
	/// </summary>
	public void StartWithOffset(float offset)
	{
		_timerVal = offset;
		_run();
	}

	public void Restart()
	{
		_timerVal = _length;
		_run();
	}

	/// <summary>
	/// Holds the timer; the time left is kept for Start.
	/// </summary>
	public void Stop()
	{
		_isActive = false;
		_activeTimers.Remove(this);
	}

	/// <summary>
	/// Stops the timer for good and drops its callbacks; starting it again does nothing.
	/// </summary>
	public void Destroy()
	{
		Stop();
		_destroyed = true;
		_onComplete = null;
		_onUpdate = null;
	}

	void _run()
	{
		if (_destroyed)
			return;

		_cycles = 0;
		_isActive = true;
		if (!_activeTimers.Contains(this))
			_activeTimers.Add(this);

		// The frame loop reaches the timers through one object kept across scene loads.
		if (_updater == null)
		{
			GameObject go = new GameObject("Timer");
			GameObject.DontDestroyOnLoad(go);
			_updater = go.AddComponent<TimerUpdater>();
		}
	}

	void _tick(float deltaTime, float unscaledDeltaTime)
	{
		if (!_isActive)
			return;

		if (_ignoreTimeScale)
			deltaTime = unscaledDeltaTime;
		_timerVal = Mathf.Max(_timerVal - deltaTime, 0f);

		if (_onUpdate != null)
			_onUpdate(_timerVal);

		if (_timerVal <= 0f)
		{
			++_cycles;
			if (_repeat && (_repeatCount <= 0 || _cycles < _repeatCount))
			{
				_timerVal = _length;
			}
			else
			{
				Stop();
			}

			if (_onComplete != null)
				_onComplete(this);
		}
	}

	/// <summary>
	/// Ticks a copy of the list, because callbacks may stop, destroy or start timers.
	/// </summary>
	static void _tickAll(float deltaTime, float unscaledDeltaTime)
	{
		Timer[] timers = _activeTimers.ToArray();
		for (int i = 0; i < timers.Length; i++)
		{
			timers[i]._tick(deltaTime, unscaledDeltaTime);
		}
	}

	class TimerUpdater : MonoBehaviour
	{
		void Update()
		{
			Timer._tickAll(Time.deltaTime, Time.unscaledDeltaTime);
		}
	}
}
