// Part of the engine stand-in: the frame loop the engine runs. The start program and the tests drive
// the scene with it: each RunFrame() advances Time, then calls Start on new scripts, Update, the
// delayed Invoke calls, the coroutines, LateUpdate, ends the objects destroyed during the frame, and
// resumes the coroutines waiting for the end of the frame. Quit() sends OnApplicationQuit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();
        static double lastFrameClock = -1;

        // Seconds one frame lasts. 0: frames follow the machine's clock (the start program);
        // a positive value makes each frame last exactly that long, without waiting (tests).
        public static float FrameTime { get; set; }

        internal static bool IsQuitting { get; private set; }

        internal static void QueueDestroy(Object obj)
        {
            destroyQueue.Add(obj);
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            timedDestroys.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void DestroyNow(Object obj)
        {
            Lifecycle.DestroyNow(obj);
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch)
                {
                    o.destroyPending = false;
                    if (!o.destroyed) Lifecycle.DestroyNow(o);
                }
            }
        }

        static void AdvanceTime()
        {
            double now = Time.RealNow;
            float delta;
            if (lastFrameClock < 0)
            {
                delta = 0f;
            }
            else if (FrameTime > 0f)
            {
                double target = lastFrameClock + FrameTime;
                if (now < target)
                {
                    Time.clockOffset += target - now;
                    now = target;
                }
                delta = FrameTime;
            }
            else
            {
                delta = (float)Math.Min(now - lastFrameClock, Time.maximumDeltaTime);
            }
            lastFrameClock = now;
            Time.frameCount++;
            Time.unscaledDeltaTime = delta;
            Time.unscaledTime += delta;
            Time.deltaTime = delta * Time.timeScale;
            Time.time += Time.deltaTime;
        }

        // Runs one frame of the scene.
        public static void RunFrame()
        {
            bool first = Application.MainThreadId < 0;
            if (first) Application.MainThreadId = Thread.CurrentThread.ManagedThreadId;
            AdvanceTime();
            if (timedDestroys.Count > 0)
            {
                foreach (KeyValuePair<Object, float> d in timedDestroys.ToArray())
                {
                    if (d.Value > Time.time) continue;
                    timedDestroys.Remove(d);
                    Object.Destroy(d.Key);
                }
            }
            // at launch the scripts of the first scene hear that the program has the focus
            if (first)
                foreach (MonoBehaviour b in Lifecycle.Behaviours.ToArray())
                    if (!b.destroyed && b.awoken) Lifecycle.Call(b, "OnApplicationFocus", true);
            Lifecycle.RunPendingStarts();
            Lifecycle.RunMessage("Update");
            Lifecycle.RunInvokes();
            CoroutineScheduler.Tick(false);
            Lifecycle.RunPendingStarts();
            Lifecycle.RunMessage("LateUpdate");
            FlushDestroys();
            CoroutineScheduler.Tick(true);
            FlushDestroys();
            int fps = Application.targetFrameRate;
            if (FrameTime <= 0f && fps > 0)
            {
                double spare = lastFrameClock + 1.0 / fps - Time.RealNow;
                if (spare > 0) Thread.Sleep(TimeSpan.FromSeconds(spare));
            }
        }

        // Runs the given number of frames.
        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !IsQuitting; i++) RunFrame();
        }

        // Ends the program's run: OnApplicationQuit on every script, the
        // settings saved, then every object destroyed.
        public static void Quit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            foreach (MonoBehaviour b in Lifecycle.Behaviours.ToArray())
                if (!b.destroyed && b.awoken) Lifecycle.Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            foreach (GameObject go in SceneRegistry.GameObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null) Lifecycle.DestroyNow(go);
        }

        // Destroys every object and starts the clock and the scene afresh (between tests).
        public static void Reset()
        {
            foreach (GameObject go in SceneRegistry.GameObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null) Lifecycle.DestroyNow(go);
            SceneRegistry.GameObjects.Clear();
            SceneRegistry.LooseObjects.Clear();
            Lifecycle.Behaviours.Clear();
            Lifecycle.PendingStart.Clear();
            destroyQueue.Clear();
            timedDestroys.Clear();
            IsQuitting = false;
            Time.time = 0f;
            Time.unscaledTime = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            lastFrameClock = -1;
            Application.MainThreadId = -1;
        }
    }
}
