// Stand-in for the Unity engine (UnityEngine), not the real engine: yield instructions, Coroutine and async operations.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A running coroutine: what it waits on, who owns it, whether it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal object m_Wait;
        internal float m_WaitUntil;
        internal int m_YieldFrame;
        internal bool m_Done;
        internal bool m_Stopped;

        internal Coroutine() { }
    }

    /// <summary>Something finished by the engine a frame or more later (level loads, resource loads).</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;
        internal Action m_Complete;
        internal int m_DueFrame;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } }
        internal AsyncOperation() { }

        internal void Finish()
        {
            if (m_IsDone) return;
            m_Progress = 1f;
            m_IsDone = true;
            if (m_Complete != null) m_Complete();
        }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        internal string m_Path;
        internal Type m_Type;
        internal Object m_Asset;

        public Object asset
        {
            get
            {
                if (!m_IsDone) Finish();
                return m_Asset;
            }
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset
        {
            get
            {
                if (!m_IsDone) Finish();
                return m_Asset;
            }
        }
    }
}
