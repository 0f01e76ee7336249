// Stand-in for HOTween's core (not the real library): the callback delegate, the shared play/loop/kill state of
// tweens and sequences, and the plug-in that tweens only the y of a Vector3.
using System;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
	}

	/// <summary>
	/// What Tweener and Sequence share: loops, loop type, auto-kill, and play/pause/restart/rewind/kill over a
	/// time line of duration x loops (loops below 0 never end).
	/// </summary>
	public abstract class ABSTweenComponent
	{
		public int loops = 1;
		public LoopType loopType = LoopType.Restart;
		public bool autoKillOnComplete = true;

		internal bool paused;
		internal bool complete;
		internal bool killed;
		internal bool started;
		internal float elapsed;
		internal Sequence owner;
		internal TweenDelegate.TweenCallback onUpdate;
		internal TweenDelegate.TweenCallback onComplete;

		/// <summary>Length of one loop.</summary>
		internal abstract float duration { get; }

		/// <summary>Length of all loops; infinite when loops is below 0.</summary>
		internal float fullDuration
		{
			get { return loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1); }
		}

		/// <summary>Reads the start values; called once, the first time the component moves.</summary>
		internal virtual void Startup()
		{
		}

		/// <summary>Puts the targets where they are at position t (0 to duration) of one loop.</summary>
		internal abstract void Apply(float t);

		internal void EnsureStarted()
		{
			if (started) return;
			started = true;
			Startup();
		}

		/// <summary>Puts the targets where they are at the given time of the whole time line.</summary>
		internal void GoTo(float time)
		{
			EnsureStarted();
			float d = duration;
			if (d <= 0f)
			{
				Apply(d);
				return;
			}
			float full = fullDuration;
			int loop;
			float t;
			if (time >= full)
			{
				loop = Math.Max(loops, 1) - 1;
				t = d;
			}
			else
			{
				loop = (int)Math.Floor(time / d);
				t = time - loop * d;
			}
			if (loopType == LoopType.Yoyo && (loop & 1) == 1)
				t = d - t;
			Apply(t);
		}

		/// <summary>Frame step of a component that no sequence owns.</summary>
		internal void Advance(float dt)
		{
			if (killed || paused || complete) return;
			EnsureStarted();
			float prev = elapsed;
			float full = fullDuration;
			elapsed = Math.Min(prev + dt, full);
			float d = duration;
			if (d > 0f && elapsed < full && Math.Floor(elapsed / d) > Math.Floor(prev / d))
			{
				// Finish the loop that was left before starting the next one.
				int ended = (int)Math.Floor(prev / d);
				Apply(loopType == LoopType.Yoyo && (ended & 1) == 1 ? 0f : d);
			}
			GoTo(elapsed);
			if (killed) return;
			if (onUpdate != null)
				onUpdate();
			if (elapsed >= full)
			{
				complete = true;
				if (onComplete != null)
					onComplete();
				if (autoKillOnComplete)
					Kill();
			}
		}

		public void Play()
		{
			if (killed) return;
			paused = false;
		}

		public void Pause()
		{
			paused = true;
		}

		/// <summary>Back to the start values, then plays.</summary>
		public void Restart()
		{
			if (killed) return;
			elapsed = 0f;
			complete = false;
			GoTo(0f);
			paused = false;
		}

		/// <summary>Back to the start values, paused.</summary>
		public void Rewind()
		{
			if (killed) return;
			elapsed = 0f;
			complete = false;
			GoTo(0f);
			paused = true;
		}

		public virtual void Kill()
		{
			killed = true;
			paused = true;
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	/// <summary>Tweens only the y of a Vector3 property, to endVal or by endVal when relative.</summary>
	public class PlugVector3Y
	{
		internal float endVal;
		internal bool isRelative;

		public PlugVector3Y(float p_endVal, bool p_isRelative)
		{
			endVal = p_endVal;
			isRelative = p_isRelative;
		}
	}
}
