// Stand-in for HOTween (not the real library): HOTween.To moves the named property or field of any object
// (public or private; float, int, double, Vector2/3/4, Color, Quaternion, or a Vector3's y) over time with an ease,
// Sequence runs tweens on one time line, and a hidden component advances them all by Time.deltaTime every frame,
// calling OnUpdate/OnComplete.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using UnityEngine;

namespace Holoville.HOTween
{
	/// <summary>
	/// This stub offers only four ease types, whereas the real HOTween EaseType also has many more
	/// curves, such as EaseInQuad, EaseOutQuad and EaseInOutCubic.
	/// </summary>
	public enum EaseType
	{
		Linear,
		EaseInCubic,
		EaseOutCirc,
		AnimationCurve,
	}

	/// <summary>
	/// This stub has only Restart and Yoyo, whereas the real HOTween LoopType also offers
	/// Incremental and YoyoInverse.
	/// </summary>
	public enum LoopType
	{
		Restart,
		Yoyo,
	}

	public static class HOTween
	{
		static readonly List<ABSTweenComponent> _tweens = new List<ABSTweenComponent>();
		static HOTweenRunner _runner;

		/// <summary>Tweens the properties named in parms on target over duration seconds; plays at once unless parms say Pause.</summary>
		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			Tweener tweener = new Tweener(p_target, p_duration, p_parms);
			Add(tweener);
			return tweener;
		}

		/// <summary>Kills every tween and sequence; returns how many.</summary>
		public static int Kill()
		{
			int count = 0;
			List<ABSTweenComponent> all = new List<ABSTweenComponent>(_tweens);
			_tweens.Clear();
			for (int i = 0; i < all.Count; ++i)
			{
				if (all[i].killed) continue;
				all[i].Kill();
				++count;
			}
			return count;
		}

		internal static void Add(ABSTweenComponent tween)
		{
			_tweens.Add(tween);
			if (_runner == null)
			{
				GameObject go = new GameObject("HOTween");
				UnityEngine.Object.DontDestroyOnLoad(go);
				_runner = go.AddComponent<HOTweenRunner>();
			}
		}

		internal static void Remove(ABSTweenComponent tween)
		{
			_tweens.Remove(tween);
		}

		internal static void Step(float dt)
		{
			ABSTweenComponent[] current = _tweens.ToArray();
			for (int i = 0; i < current.Length; ++i)
			{
				ABSTweenComponent tween = current[i];
				if (tween.killed || tween.owner != null)
				{
					_tweens.Remove(tween);
					continue;
				}
				tween.Advance(dt);
				if (tween.killed)
					_tweens.Remove(tween);
			}
		}

		internal static float Ease(EaseType ease, AnimationCurve curve, float t)
		{
			switch (ease)
			{
				case EaseType.EaseInCubic:
					return t * t * t;
				case EaseType.EaseOutCirc:
					t -= 1f;
					return (float)Math.Sqrt(1f - t * t);
				case EaseType.AnimationCurve:
					return curve != null ? curve.Evaluate(t) : t;
				default:
					return t;
			}
		}
	}

	/// <summary>Hidden component that advances all tweens once a frame.</summary>
	internal class HOTweenRunner : MonoBehaviour
	{
		void Update()
		{
			HOTween.Step(Time.deltaTime);
		}
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType easeType = EaseType.Linear;
		internal AnimationCurve easeCurve;
		internal bool autoKill = true;
		internal bool paused;
		internal TweenDelegate.TweenCallback onUpdate;
		internal TweenDelegate.TweenCallback onComplete;

		/// <summary>Property or field to tween and its end value (or a PlugVector3Y).</summary>
		public TweenParms Prop(string p_propName, object p_endVal)
		{
			props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			easeType = p_easeType;
			return this;
		}

		public TweenParms Ease(AnimationCurve p_animCurve)
		{
			easeType = EaseType.AnimationCurve;
			easeCurve = p_animCurve;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function)
		{
			onUpdate = p_function;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}

		public TweenParms AutoKill(bool p_active)
		{
			autoKill = p_active;
			return this;
		}

		public TweenParms Pause()
		{
			paused = true;
			return this;
		}
	}

	public class SequenceParms
	{
		internal TweenDelegate.TweenCallback onComplete;

		public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}
	}

	public class Tweener : ABSTweenComponent
	{
		class TweenProp
		{
			public string name;
			public object endArg;
			public PropertyInfo property;
			public FieldInfo field;
			public Type type;
			public object start;
			public object end;
		}

		object _target;
		readonly float _duration;
		readonly EaseType _easeType;
		readonly AnimationCurve _easeCurve;
		readonly List<TweenProp> _props = new List<TweenProp>();

		internal Tweener(object p_target, float p_duration, TweenParms p_parms)
		{
			_target = p_target;
			_duration = Math.Max(p_duration, 0f);
			_easeType = p_parms.easeType;
			_easeCurve = p_parms.easeCurve;
			autoKillOnComplete = p_parms.autoKill;
			paused = p_parms.paused;
			onUpdate = p_parms.onUpdate;
			onComplete = p_parms.onComplete;
			for (int i = 0; i < p_parms.props.Count; ++i)
			{
				TweenProp prop = new TweenProp();
				prop.name = p_parms.props[i].Key;
				prop.endArg = p_parms.props[i].Value;
				_props.Add(prop);
			}
		}

		/// <summary>The tweened object; null once the tween is killed.</summary>
		public object target
		{
			get { return _target; }
		}

		internal override float duration
		{
			get { return _duration; }
		}

		internal override void Startup()
		{
			if (_target == null) return;
			for (int i = 0; i < _props.Count; ++i)
			{
				TweenProp p = _props[i];
				for (Type t = _target.GetType(); t != null && p.property == null && p.field == null; t = t.BaseType)
				{
					BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
					p.property = t.GetProperty(p.name, flags);
					if (p.property != null && (!p.property.CanRead || !p.property.CanWrite)) p.property = null;
					if (p.property == null) p.field = t.GetField(p.name, flags);
				}
				if (p.property == null && p.field == null)
				{
					Debug.LogWarning("HOTween: " + _target.GetType().Name + " has no property or field named " + p.name);
					continue;
				}
				p.type = p.property != null ? p.property.PropertyType : p.field.FieldType;
				p.start = p.property != null ? p.property.GetValue(_target, null) : p.field.GetValue(_target);

				PlugVector3Y plugY = p.endArg as PlugVector3Y;
				if (plugY != null)
				{
					Vector3 end = (Vector3)p.start;
					end.y = plugY.isRelative ? end.y + plugY.endVal : plugY.endVal;
					p.end = end;
				}
				else if (p.type == typeof(float))
					p.end = Convert.ToSingle(p.endArg);
				else if (p.type == typeof(int))
					p.end = Convert.ToInt32(p.endArg);
				else if (p.type == typeof(double))
					p.end = Convert.ToDouble(p.endArg);
				else
					p.end = p.endArg;
			}
		}

		internal override void Apply(float t)
		{
			if (killed || _target == null) return;
			UnityEngine.Object unityTarget = _target as UnityEngine.Object;
			if (!ReferenceEquals(unityTarget, null) && unityTarget == null)
			{
				// The target was destroyed: the tween ends quietly.
				Kill();
				return;
			}
			float f = _duration > 0f ? HOTween.Ease(_easeType, _easeCurve, t / _duration) : 1f;
			for (int i = 0; i < _props.Count; ++i)
			{
				TweenProp p = _props[i];
				if (p.type == null) continue;
				object value = Lerp(p.start, p.end, f);
				if (p.property != null)
					p.property.SetValue(_target, value, null);
				else
					p.field.SetValue(_target, value);
			}
		}

		static object Lerp(object a, object b, float f)
		{
			if (a is float) return (float)a + ((float)b - (float)a) * f;
			if (a is int) return (int)Math.Round((int)a + ((int)b - (int)a) * f);
			if (a is double) return (double)a + ((double)b - (double)a) * f;
			if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * f;
			if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * f;
			if (a is Vector4) return (Vector4)a + ((Vector4)b - (Vector4)a) * f;
			if (a is Color) return (Color)a + ((Color)b - (Color)a) * f;
			if (a is Quaternion) return Quaternion.SlerpUnclamped((Quaternion)a, (Quaternion)b, f);
			return f >= 1f ? b : a;
		}

		public override void Kill()
		{
			base.Kill();
			_target = null;
			HOTween.Remove(this);
		}
	}

	/// <summary>Tweens placed on one time line. A new sequence is paused until Play or Restart.</summary>
	public class Sequence : ABSTweenComponent
	{
		class Item
		{
			public float time;
			public ABSTweenComponent tween;
			public float last;
		}

		readonly List<Item> _items = new List<Item>();
		float _duration;

		public Sequence()
		{
			paused = true;
			HOTween.Add(this);
		}

		public Sequence(SequenceParms p_parms) : this()
		{
			onComplete = p_parms.onComplete;
		}

		internal override float duration
		{
			get { return _duration; }
		}

		/// <summary>Places a tween at the given time of the sequence; returns the sequence's new duration.</summary>
		public float Insert(float p_time, ABSTweenComponent p_twMember)
		{
			Item item = new Item();
			item.time = p_time;
			item.tween = p_twMember;
			item.last = -1f;
			_items.Add(item);
			p_twMember.owner = this;
			HOTween.Remove(p_twMember);
			_duration = Math.Max(_duration, p_time + p_twMember.fullDuration);
			return _duration;
		}

		internal override void Apply(float t)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				Item item = _items[i];
				ABSTweenComponent tween = item.tween;
				if (tween.killed) continue;
				float full = tween.fullDuration;
				float local = Math.Min(Math.Max(t - item.time, 0f), full);
				if (local == item.last) continue;
				float before = item.last;
				item.last = local;
				tween.GoTo(local);
				if (tween.killed) continue;
				if (tween.onUpdate != null)
					tween.onUpdate();
				if (local >= full && before < full && tween.onComplete != null)
					tween.onComplete();
			}
		}

		public override void Kill()
		{
			base.Kill();
			for (int i = 0; i < _items.Count; ++i)
				if (!_items[i].tween.killed) _items[i].tween.Kill();
			HOTween.Remove(this);
		}
	}
}
