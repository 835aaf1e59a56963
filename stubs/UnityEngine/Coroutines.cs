// Stand-in for the Unity engine: coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        float m_end = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                float now = Time.realtimeSinceStartup;
                if (m_end < 0) m_end = now + waitTime;
                if (now < m_end) return true;
                m_end = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_pred;
        public WaitUntil(Func<bool> predicate) { m_pred = predicate; }
        public override bool keepWaiting { get { return !m_pred(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal MonoBehaviour m_owner;
        internal object m_wait;
        internal int m_tick;
        internal float m_until;
        internal bool m_done;
        internal List<Coroutine> m_waiters;
    }

    internal static class Coroutines
    {
        internal static List<Coroutine> s_all = new List<Coroutine>();
        internal static int s_tick;

        internal static Coroutine Start(MonoBehaviour b, IEnumerator e)
        {
            Coroutine c = new Coroutine { m_owner = b };
            c.m_stack.Push(e);
            s_all.Add(c);
            Run(c);
            return c;
        }

        static bool Alive(Coroutine c)
        {
            MonoBehaviour b = c.m_owner;
            return !b.m_destroyed && b.m_go.activeInHierarchy;
        }

        // 运行到下一个需要等待的 yield
        static void Run(Coroutine c)
        {
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (!more)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) Finish(c);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator ie)
                {
                    c.m_stack.Push(ie);
                    continue;
                }
                if (y is Coroutine w)
                {
                    if (w.m_done) continue;
                    (w.m_waiters ?? (w.m_waiters = new List<Coroutine>())).Add(c);
                }
                c.m_wait = y;
                c.m_tick = s_tick;
                if (y is WaitForSeconds s) c.m_until = Time.time + s.m_Seconds;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_all.Remove(c);
            if (c.m_waiters == null) return;
            foreach (Coroutine w in c.m_waiters)
            {
                if (w.m_done) continue;
                if (!Alive(w)) Stop(w);
                else
                {
                    w.m_wait = null;
                    Run(w);
                }
            }
        }

        static void Stop(Coroutine c)
        {
            c.m_done = true;
            s_all.Remove(c);
        }

        internal static void StopAll(Behaviour b)
        {
            foreach (Coroutine c in s_all.ToArray()) if (c.m_owner == (object)b) Stop(c);
        }

        // endOfFrame: 只恢复 WaitForEndOfFrame; 否则恢复其余到期的
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in s_all.ToArray())
            {
                if (c.m_done) continue;
                if (!Alive(c))
                {
                    Stop(c);
                    continue;
                }
                object w = c.m_wait;
                bool ready;
                if (w is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame || w is Coroutine) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= c.m_until;
                else ready = c.m_tick < s_tick;
                if (!ready) continue;
                c.m_wait = null;
                Run(c);
            }
        }
    }
}
