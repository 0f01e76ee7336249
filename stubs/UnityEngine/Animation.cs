// Stand-in for the Unity engine (UnityEngine), not the real engine: Animator and AnimationCurve.
// No clips play: Animator keeps its speed, the triggers set and the state last played;
// AnimationCurve evaluates its keys for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        int m_StateHash;
        float m_StateTime;

        public Animator() { speed = 1f; }

        public float speed { get; set; }

        /// <summary>FNV-1a of the name: stable across runs, like Unity's hash of a state or parameter name.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261u;
                foreach (char c in name ?? string.Empty) h = (h ^ c) * 16777619u;
                return (int)h;
            }
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// Triggers stay set until ResetTrigger, because nothing in this stub consumes them; Unity
        /// clears a trigger when a transition uses it.
        /// </summary>
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { m_Triggers.Remove(StringToHash(name)); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_StateHash = StringToHash(stateName);
            m_StateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        /// <summary>
        /// layerIndex is ignored, and normalizedTime stays at the value Play stored because no clip
        /// advances it; in Unity it grows while the state plays.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_StateHash, m_StateTime);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int m_Hash;
        readonly float m_NormalizedTime;

        internal AnimatorStateInfo(int hash, float normalizedTime)
        {
            m_Hash = hash;
            m_NormalizedTime = normalizedTime;
        }

        public bool IsName(string name) { return m_Hash != 0 && m_Hash == Animator.StringToHash(name); }
        public int nameHash { get { return m_Hash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Keys;

        public AnimationCurve() { m_Keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return m_Keys.Length; } }

        /// <summary>
        /// A key at a time already in use is added as a second key, and the index of the first key
        /// at that time is returned (keys at 0 and 1, then AddKey(1, 5): three keys, result 1).
        /// Unity's AddKey adds nothing in that case and returns -1.
        /// </summary>
        public int AddKey(float time, float value)
        {
            List<Keyframe> list = new List<Keyframe>(m_Keys);
            list.Add(new Keyframe(time, value));
            keys = list.ToArray();
            return Array.FindIndex(m_Keys, k => k.time == time);
        }

        /// <summary>Hermite interpolation between the keys around time, clamped at both ends.</summary>
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0f;
            if (m_Keys.Length == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (i < m_Keys.Length - 1 && m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            // If timeStart equals timeEnd, this tangent is infinite, or NaN when the values also
            // match; Unity's Linear returns a one-key curve at timeStart instead.
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }
}
