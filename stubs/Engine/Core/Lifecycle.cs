// Part of the engine stand-in: calls the script messages (Awake, OnEnable, Start, Update, LateUpdate,
// OnDisable, OnDestroy, OnApplicationQuit …) the way the engine does, finding them by name on the
// script's class (public or private) by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        // every script on every live object, in the order they were added
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The message method of that name with no parameters (or the one-parameter form when
        // parameterCount is 1), searched from the script's class down to MonoBehaviour.
        internal static MethodInfo Find(Type type, string name, int parameterCount = 0)
        {
            Dictionary<string, MethodInfo> byName;
            lock (methods)
            {
                if (!methods.TryGetValue(type, out byName))
                {
                    byName = new Dictionary<string, MethodInfo>();
                    methods[type] = byName;
                }
                string key = name + "/" + parameterCount;
                MethodInfo m;
                if (byName.TryGetValue(key, out m)) return m;
                m = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo candidate in t.GetMethods(Flags))
                    {
                        if (candidate.Name != name || candidate.IsGenericMethodDefinition) continue;
                        if (candidate.GetParameters().Length != parameterCount) continue;
                        m = candidate;
                        break;
                    }
                    if (m != null) break;
                }
                byName[key] = m;
                return m;
            }
        }

        // Calls a message; an exception is logged as the engine does and the loop goes on.
        internal static object Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(b, null);
                if (result is System.Collections.IEnumerator && (name == "Start" || name == "OnApplicationPause"))
                {
                    if (!b.destroyed && b.gameObject.activeInHierarchy)
                        CoroutineScheduler.Start(b, (System.Collections.IEnumerator)result);
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, b);
                return null;
            }
        }

        internal static void Call(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = Find(b.GetType(), name, 1);
            if (m == null) return;
            try
            {
                m.Invoke(b, new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, b);
            }
        }

        internal static object CallByName(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = arg == null ? Find(b.GetType(), name) : null;
            if (m == null) m = Find(b.GetType(), name, 1);
            if (m == null)
            {
                m = Find(b.GetType(), name);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called.");
                    return null;
                }
            }
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, b);
                return null;
            }
        }

        internal static void SendMessage(MonoBehaviour b, string name, object arg)
        {
            MethodInfo m = Find(b.GetType(), name, 1);
            object[] args = null;
            if (m != null) args = new[] { arg };
            else m = Find(b.GetType(), name);
            if (m == null) return;
            try
            {
                m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, b);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null) return;
            Behaviours.Add(b);
            if (c.gameObject.activeInHierarchy)
            {
                Awake(b);
                if (b.enabledFlag && !b.destroyed) Enable(b);
            }
        }

        static void Awake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            if (!b.startQueued)
            {
                b.startQueued = true;
                PendingStart.Add(b);
            }
            Call(b, "Awake");
        }

        static void Enable(MonoBehaviour b)
        {
            if (b.onEnableCalled || b.destroyed) return;
            b.onEnableCalled = true;
            Call(b, "OnEnable");
        }

        static void Disable(MonoBehaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour b = behaviour as MonoBehaviour;
            if (b == null || b.destroyed || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabledFlag)
            {
                Awake(b);
                Enable(b);
            }
            else Disable(b);
        }

        // The objects whose active-in-hierarchy state follows the given object's.
        static void Collect(GameObject go, List<GameObject> into, bool root)
        {
            if (!root && !go.activeSelfFlag) return;
            into.Add(go);
            foreach (Transform child in go.transform.Children.ToArray())
                Collect(child.gameObject, into, false);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            List<GameObject> objects = new List<GameObject>();
            Collect(go, objects, true);
            foreach (GameObject g in objects)
            {
                foreach (Component c in g.ComponentList.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null || b.destroyed) continue;
                    if (active)
                    {
                        if (!g.activeInHierarchy) break;
                        Awake(b);
                        if (b.enabledFlag && g.activeInHierarchy) Enable(b);
                    }
                    else
                    {
                        Disable(b);
                        CoroutineScheduler.StopAll(b);
                    }
                }
            }
        }

        // Destroys now: OnDisable then OnDestroy on the scripts, children first taken along.
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> all = new List<GameObject>();
                CollectAll(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.ComponentList.ToArray())
                        if (c is MonoBehaviour) Disable((MonoBehaviour)c);
                foreach (GameObject g in all)
                    foreach (Component c in g.ComponentList.ToArray())
                    {
                        MonoBehaviour b = c as MonoBehaviour;
                        if (b != null) Teardown(b);
                    }
                go.transform.DetachFromParent();
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.ComponentList.ToArray()) c.destroyed = true;
                    g.ComponentList.Clear();
                    g.DestroyInternal();
                }
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
                    return;
                }
                MonoBehaviour b = comp as MonoBehaviour;
                if (b != null)
                {
                    Disable(b);
                    Teardown(b);
                }
                comp.DestroyInternal();
                return;
            }
            obj.DestroyInternal();
        }

        static void Teardown(MonoBehaviour b)
        {
            CoroutineScheduler.StopAll(b);
            b.CancelInvoke();
            if (b.awoken && !b.destroyed) Call(b, "OnDestroy");
            b.destroyed = true;
            Behaviours.Remove(b);
            PendingStart.Remove(b);
        }

        static void CollectAll(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.Children.ToArray())
                CollectAll(child.gameObject, into);
        }

        // Start for the scripts that are awake and enabled and have not started.
        internal static void RunPendingStarts()
        {
            for (int pass = 0; pass < 16 && PendingStart.Count > 0; pass++)
            {
                MonoBehaviour[] batch = PendingStart.ToArray();
                bool any = false;
                foreach (MonoBehaviour b in batch)
                {
                    if (b.destroyed) { PendingStart.Remove(b); continue; }
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    PendingStart.Remove(b);
                    any = true;
                    Call(b, "Start");
                }
                if (!any) break;
            }
        }

        internal static void RunMessage(string name)
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b.destroyed || !b.started || !b.isActiveAndEnabled) continue;
                if (Find(b.GetType(), name) == null) continue;
                Call(b, name);
            }
        }

        internal static void RunInvokes()
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b.destroyed || b.invokes.Count == 0) continue;
                foreach (InvokeEntry e in b.invokes.ToArray())
                {
                    if (e.cancelled || e.due > Time.time) continue;
                    if (e.rate > 0f) e.due += e.rate;
                    else b.invokes.Remove(e);
                    if (!b.isActiveAndEnabled && e.rate > 0f) continue;
                    CallByName(b, e.methodName, null);
                    if (b.destroyed) break;
                }
            }
        }
    }
}
