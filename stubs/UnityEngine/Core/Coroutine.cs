// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of iterators (a yielded IEnumerator runs inside its parent).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Normal, Fixed, EndOfFrame }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool done;

        // What the coroutine waits for.
        private object m_Wait;
        private int m_SetFrame;
        private Engine.FramePhase m_SetPhase;
        private double m_ResumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            m_Stack.Clear();
            owner.coroutines.Remove(this);
        }

        internal Phase WaitPhase
        {
            get
            {
                if (m_Wait is WaitForEndOfFrame) return Phase.EndOfFrame;
                // A frame here has a single physics step (Engine.Frame calls Physics2D.Simulate
                // once), so a WaitForFixedUpdate resumes once per frame, whereas Unity may run
                // several fixed steps in a frame or none.
                if (m_Wait is WaitForFixedUpdate) return Phase.Fixed;
                return Phase.Normal;
            }
        }

        /// <summary>True when the coroutine may go on in the given phase of the current frame.</summary>
        internal bool Ready(Phase phase)
        {
            if (done || phase != WaitPhase) return false;
            int frame = Time.frameCount;
            if (phase == Phase.EndOfFrame)
                return frame > m_SetFrame || m_SetPhase < Engine.FramePhase.EndOfFrame;
            if (frame <= m_SetFrame) return false;
            if (m_Wait is WaitForSeconds) return Engine.TimeExact + 1e-6 >= m_ResumeTime;
            Coroutine other = m_Wait as Coroutine;
            if (other != null) return other.done;
            AsyncOperation op = m_Wait as AsyncOperation;
            if (op != null) return op.isDone;
            return true;
        }

        /// <summary>Runs the coroutine up to its next wait.</summary>
        internal void Step()
        {
            while (!done && m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_Wait = y;
                m_SetFrame = Time.frameCount;
                m_SetPhase = Engine.Phase;
                WaitForSeconds w = y as WaitForSeconds;
                if (w != null) m_ResumeTime = Engine.TimeExact + w.seconds;
                return;
            }
            if (!done) Stop();
        }
    }

    /// <summary>An asynchronous scene load: done the frame after it starts, unless scene activation is held back.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool m_AllowSceneActivation = true;
        internal bool done;
        /// <summary>
        /// Only Engine sets this: it stays 0 until the frame after the load begins, then becomes
        /// 0.9 while activation is held or 1 on completion, whereas Unity reports intermediate
        /// values as the load proceeds.
        /// </summary>
        internal float progressValue;
        internal int startFrame;
        internal int sceneIndex;

        public bool isDone { get { return done; } }

        public float progress { get { return progressValue; } }

        public bool allowSceneActivation
        {
            get { return m_AllowSceneActivation; }
            set { m_AllowSceneActivation = value; }
        }

        internal void Complete()
        {
            done = true;
            progressValue = 1f;
        }
    }
}
