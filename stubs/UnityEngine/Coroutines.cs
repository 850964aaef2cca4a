// Stand-in for the Unity engine (UnityEngine): coroutine handles and the things a coroutine can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // A running coroutine; yielding it waits until it ends.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal WaitKind m_Wait;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal AsyncOperation m_Operation;
        internal Coroutine m_Awaited;
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    internal enum WaitKind
    {
        NextFrame,
        Seconds,
        EndOfFrame,
        Operation,
        Coroutine
    }

    // Waits for the given scaled time (Time.time).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    // Resumes after LateUpdate of the current frame.
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A wait that lasts while keepWaiting is true; checked once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    // Waits for the given unscaled time, counted in frame time as the loop advances it.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Seconds;
        float m_End = -1f;

        public WaitForSecondsRealtime(float time)
        {
            m_Seconds = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0f)
                {
                    m_End = Time.s_UnscaledTime + m_Seconds;
                }
                if (Time.s_UnscaledTime < m_End)
                {
                    return true;
                }
                m_End = -1f;
                return false;
            }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    // Work that finishes later; yielding it waits until isDone.
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_IsDone;
        internal float m_Progress;

        public bool isDone { get { return m_IsDone; } }

        public float progress { get { return m_IsDone ? 1f : m_Progress; } }

        public int priority { get; set; }

        internal void Complete()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }
    }
}
