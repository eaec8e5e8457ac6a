// Stand-in for the engine's UnityEngine.Object: the base of every engine object, with the
// "destroyed object compares equal to null" rule, cloning and destruction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId = 1;
        int instanceId;
        internal bool destroyed;
        internal bool destroyPending;
        internal bool dontDestroyOnLoad;
        string objectName = "";

        public Object()
        {
            instanceId = nextInstanceId++;
            ObjectTracker.Add(this);
        }

        // A copy made field by field gets its own identity.
        internal void InitAsClone()
        {
            instanceId = nextInstanceId++;
            destroyed = false;
            destroyPending = false;
            dontDestroyOnLoad = false;
            ObjectTracker.Add(this);
        }

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return CompareObjects(this, o);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        static bool CompareObjects(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null);
            bool bNull = ReferenceEquals(b, null);
            if (aNull && bNull) return true;
            if (bNull) return !IsAlive(a);
            if (aNull) return !IsAlive(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        // ---- cloning ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return ObjectCloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)ObjectCloner.Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, false, position, rotation);
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (t > 0f)
            {
                EngineLoop.ScheduleDestroy(obj, Time.time + t);
                return;
            }
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            EngineLoop.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        // Called once when the object is really destroyed.
        internal virtual void DestroyInternal()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target)) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null)
            {
                // The engine honours this call only for a root game object or a component on one,
                // and for any other object it logs a warning and does nothing; this stub instead
                // marks the hierarchy's root, so calling it on a child keeps the whole hierarchy
                // across loads.
                Transform root = go.transform.root;
                root.gameObject.dontDestroyOnLoad = true;
            }
            target.dontDestroyOnLoad = true;
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return SceneRegistry.FindObjects(type, false).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return SceneRegistry.FindObjects(typeof(T), false).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return SceneRegistry.FindObjects(type, false).ToArray();
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    // The objects that live in the loaded scene (game objects and the assets made at run time).
    internal static class SceneRegistry
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Object> LooseObjects = new List<Object>();

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (GameObject go in GameObjects.ToArray())
                    if (!go.destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
                yield break;
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (GameObject go in GameObjects.ToArray())
                {
                    if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                    foreach (Component c in go.ComponentList.ToArray())
                    {
                        if (c.destroyed || !type.IsInstanceOfType(c)) continue;
                        yield return c;
                    }
                }
            }
            foreach (Object o in LooseObjects.ToArray())
                if (!o.destroyed && type.IsInstanceOfType(o)) yield return o;
        }
    }
}
