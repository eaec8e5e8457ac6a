// Stand-in for the engine's coroutine types (UnityEngine.YieldInstruction, Coroutine,
// WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation) and the
// scheduler that steps them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal object waitingOn;
        internal float waitUntilTime;
        internal bool endOfFrame;
        internal int lastStepFrame = -1;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < waitUntil;
                if (!wait) waitUntil = -1f;
                return wait;
            }
        }

        public override void Reset()
        {
            waitUntil = -1f;
        }
    }

    // An operation that finishes later (loading, requests); coroutines wait on it.
    public class AsyncOperation : YieldInstruction
    {
        bool doneFlag;
        Action<AsyncOperation> completedHandlers;

        public virtual bool isDone
        {
            get { return doneFlag; }
        }

        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, whereas Unity's AsyncOperation reports
        /// fractional values while the operation is still running.
        /// </summary>
        public virtual float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        // Marks the operation done and raises `completed`.
        protected internal void Finish()
        {
            if (doneFlag) return;
            doneFlag = true;
            Action<AsyncOperation> c = completedHandlers;
            completedHandlers = null;
            if (c != null) c(this);
        }
    }

    internal static class CoroutineScheduler
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.routine = routine;
            c.stack.Push(routine);
            owner.coroutines.Add(c);
            running.Add(c);
            Step(c);
            return c;
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            c.stack.Clear();
            c.waitingOn = null;
            running.Remove(c);
            if (c.owner != null) c.owner.coroutines.Remove(c);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine == null || routine.owner != owner) return;
            Finish(routine);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in owner.coroutines.ToArray()) Finish(c);
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Step(Coroutine c)
        {
            c.lastStepFrame = Time.frameCount;
            c.waitingOn = null;
            c.endOfFrame = false;
            while (!c.done && c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction)
                {
                    if (((CustomYieldInstruction)y).keepWaiting) { c.waitingOn = y; return; }
                    continue;
                }
                if (y is IEnumerator)
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is Coroutine)
                {
                    if (((Coroutine)y).done) continue;
                    c.waitingOn = y;
                    return;
                }
                if (y is WaitForSeconds)
                {
                    c.waitingOn = y;
                    c.waitUntilTime = Time.time + ((WaitForSeconds)y).m_Seconds;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    c.waitingOn = y;
                    c.endOfFrame = true;
                    return;
                }
                c.waitingOn = y;
                return;
            }
            if (c.done) return;
            Finish(c);
            // the coroutines waiting for this one go on in the same frame
            foreach (Coroutine waiter in running.ToArray())
                if (!waiter.done && waiter.waitingOn == c) Step(waiter);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.endOfFrame != endOfFrame) return false;
            object w = c.waitingOn;
            if (w == null) return true;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is WaitForSeconds) return Time.time >= c.waitUntilTime;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        // Resumes the coroutines whose wait is over (the ones waiting for the end of the frame,
        // or all others).
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || c.owner == null) continue;
                if (c.owner.destroyed) { Finish(c); continue; }
                if (!endOfFrame && c.lastStepFrame == Time.frameCount) continue;
                bool ready;
                try
                {
                    ready = Ready(c, endOfFrame);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    continue;
                }
                if (ready) Step(c);
            }
        }

        internal static int Count
        {
            get { return running.Count; }
        }
    }
}
