// Stand-in for DOTween (not the real library): Transform.DOLocalRotate/DOLocalMoveY and DOVirtual.Float tween over
// time with an ease, Sequence runs tweens on one time line (Append/Insert), and a hidden component advances them
// all by Time.deltaTime every frame, calling OnComplete. Tweens play at once and are killed when complete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Tweener and Sequence constructors put each new tween on DOTween's static list, and the first
	/// tween also creates the DontDestroyOnLoad runner object. Sequence.Add takes a nested tween
	/// off that list, so only the outer sequence is stepped, and it drives its children through
	/// Apply at their own offsets. Advance clamps elapsed time to Duration and applies the eased
	/// value; when the end is reached, it calls OnComplete and then kills the tween.
	/// </summary>
	public delegate void TweenCallback();
	public delegate void TweenCallback<T>(T value);

	public enum Ease
	{
		OutQuad,
		OutExpo,
		OutBounce,
	}

	public enum RotateMode
	{
		LocalAxisAdd,
	}

	public abstract class Tween
	{
		internal bool killed;
		internal bool complete;
		internal bool started;
		internal bool playing = true;
		internal float elapsed;
		internal Sequence owner;
		internal TweenCallback onComplete;

		internal abstract float Duration { get; }

		/// <summary>Reads the start values; called once, the first time the tween moves.</summary>
		internal virtual void Startup()
		{
		}

		/// <summary>Puts the target where it is at time t (0 to Duration).</summary>
		internal abstract void Apply(float t);

		internal void EnsureStarted()
		{
			if (started) return;
			started = true;
			Startup();
		}

		internal void Advance(float dt)
		{
			if (killed || !playing || complete) return;
			EnsureStarted();
			elapsed = Math.Min(elapsed + dt, Duration);
			Apply(elapsed);
			if (killed) return;
			if (elapsed >= Duration)
			{
				complete = true;
				if (onComplete != null)
					onComplete();
				Kill();
			}
		}

		internal virtual void Kill()
		{
			killed = true;
			DOTween.Remove(this);
		}
	}

	public class Tweener : Tween
	{
		readonly float _duration;
		readonly UnityEngine.Object _target;
		readonly Action _startup;
		readonly Action<float> _setter;
		internal Ease ease = Ease.OutQuad;

		internal Tweener(UnityEngine.Object target, float duration, Action startup, Action<float> setter)
		{
			_target = target;
			_duration = Math.Max(duration, 0f);
			_startup = startup;
			_setter = setter;
			DOTween.Add(this);
		}

		internal override float Duration
		{
			get { return _duration; }
		}

		internal override void Startup()
		{
			if (_startup != null && !_targetGone())
				_startup();
		}

		internal override void Apply(float t)
		{
			if (killed) return;
			if (_targetGone())
			{
				// The target was destroyed: the tween ends quietly.
				Kill();
				return;
			}
			_setter(DOTween.Evaluate(ease, _duration > 0f ? t / _duration : 1f));
		}

		bool _targetGone()
		{
			return !ReferenceEquals(_target, null) && _target == null;
		}
	}

	/// <summary>Tweens on one time line; each nested tween reads its start values when the sequence reaches it.</summary>
	public class Sequence : Tween
	{
		class Item
		{
			public float time;
			public Tween tween;
			public float last = -1f;
		}

		readonly List<Item> _items = new List<Item>();
		float _duration;

		internal Sequence()
		{
			DOTween.Add(this);
		}

		internal override float Duration
		{
			get { return _duration; }
		}

		internal void Add(float time, Tween t)
		{
			Item item = new Item();
			item.time = time;
			item.tween = t;
			_items.Add(item);
			t.owner = this;
			DOTween.Remove(t);
			_duration = Math.Max(_duration, time + t.Duration);
		}

		internal override void Apply(float t)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				Item item = _items[i];
				Tween tween = item.tween;
				if (tween.killed || t < item.time) continue;
				float d = tween.Duration;
				float local = Math.Min(t - item.time, d);
				if (local == item.last) continue;
				float before = item.last;
				item.last = local;
				tween.EnsureStarted();
				tween.Apply(local);
				if (local >= d && before < d && tween.onComplete != null)
					tween.onComplete();
			}
		}

		internal override void Kill()
		{
			base.Kill();
			for (int i = 0; i < _items.Count; ++i)
				if (!_items[i].tween.killed) _items[i].tween.Kill();
		}
	}

	public static class DOTween
	{
		static readonly List<Tween> _tweens = new List<Tween>();
		static DOTweenRunner _runner;

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		internal static void Add(Tween t)
		{
			_tweens.Add(t);
			if (_runner == null)
			{
				GameObject go = new GameObject("DOTween");
				UnityEngine.Object.DontDestroyOnLoad(go);
				_runner = go.AddComponent<DOTweenRunner>();
			}
		}

		internal static void Remove(Tween t)
		{
			_tweens.Remove(t);
		}

		internal static void Step(float dt)
		{
			Tween[] current = _tweens.ToArray();
			for (int i = 0; i < current.Length; ++i)
			{
				if (current[i].owner != null || current[i].killed)
				{
					_tweens.Remove(current[i]);
					continue;
				}
				current[i].Advance(dt);
			}
		}

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.OutExpo:
					return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
				case Ease.OutBounce:
					if (t < 1f / 2.75f) return 7.5625f * t * t;
					if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
					if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
					t -= 2.625f / 2.75f;
					return 7.5625f * t * t + 0.984375f;
				default:
					return 1f - (1f - t) * (1f - t);
			}
		}
	}

	/// <summary>Hidden component that advances all tweens once a frame.</summary>
	internal class DOTweenRunner : MonoBehaviour
	{
		void Update()
		{
			DOTween.Step(Time.deltaTime);
		}
	}

	public static class DOVirtual
	{
		/// <summary>Tweens a value from from to to, handing each step to onVirtualUpdate.</summary>
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			return new Tweener(null, duration, null, delegate(float f) { onVirtualUpdate(from + (to - from) * f); });
		}
	}

	public static class ShortcutExtensions
	{
		/// <summary>Turns the transform by endValue (Euler degrees) about its local axes.</summary>
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
		{
			Quaternion start = Quaternion.identity;
			return new Tweener(target, duration,
				delegate { start = target.localRotation; },
				delegate(float f) { target.localRotation = start * Quaternion.Euler(endValue * f); });
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping)
		{
			float start = 0f;
			return new Tweener(target, duration,
				delegate { start = target.localPosition.y; },
				delegate(float f)
				{
					Vector3 pos = target.localPosition;
					pos.y = start + (endValue - start) * f;
					if (snapping) pos.y = (float)Math.Round(pos.y);
					target.localPosition = pos;
				});
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tweener
		{
			t.ease = ease;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		/// <summary>Adds a tween at the end of the sequence.</summary>
		public static Sequence Append(this Sequence s, Tween t)
		{
			s.Add(s.Duration, t);
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			s.Add(atPosition, t);
			return s;
		}
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			if (!t.killed) t.playing = true;
			return t;
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			if (t.killed) return;
			if (complete)
			{
				t.EnsureStarted();
				t.Apply(t.Duration);
				if (t.onComplete != null)
					t.onComplete();
			}
			t.Kill();
		}
	}
}
