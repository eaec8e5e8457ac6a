// Stand-in for the engine's UnityEngine.GameObject: a named object holding components, with the
// active-in-hierarchy rule and the component lookups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal bool activeSelfFlag = true;
        Transform transformComponent;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Transform())
        {
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            transformComponent = transform;
            transformComponent.Attach(this);
            ComponentList.Add(transformComponent);
            SceneRegistry.GameObjects.Add(this);
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        internal void ReplaceTransform(Transform t)
        {
            int i = ComponentList.IndexOf(transformComponent);
            transformComponent = t;
            ComponentList[i] = t;
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is stored and compared here, whereas Unity reports an error when a tag is set
        /// that is not defined in the project's tag list.
        /// </summary>
        public string tag
        {
            get { return tagValue; }
            set { tagValue = value; }
        }

        public bool CompareTag(string tag)
        {
            return tagValue == tag;
        }

        /// <summary>
        /// Any int is stored here, whereas Unity only accepts layers 0 to 31 and reports an error
        /// for a value outside that range.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                Transform t = transformComponent;
                while (t != null)
                {
                    if (!t.gameObject.activeSelfFlag) return false;
                    t = t.parent;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfFlag == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) Lifecycle.HierarchyActiveChanged(this, isActive);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// There is no check for DisallowMultipleComponent here, so a second copy of such a type is
        /// added, where Unity refuses to add it.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (componentType == typeof(RectTransform))
            {
                if (transformComponent is RectTransform) return null;
                RectTransform rt = new RectTransform();
                rt.CopyFrom(transformComponent);
                rt.Attach(this);
                transformComponent.ReplaceWith(rt);
                ReplaceTransform(rt);
                return rt;
            }
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent r = (RequireComponent)a;
                foreach (Type t in r.Types)
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            ObjectCloner.FillSerializedDefaults(c, 0);
            c.Attach(this);
            ComponentList.Add(c);
            Lifecycle.ComponentAdded(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            ComponentList.Remove(c);
        }

        static bool Live(Component c)
        {
            return !c.destroyed;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in ComponentList)
                if (Live(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            return ComponentList.Where(c => Live(c) && c is T).Cast<T>().ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transformComponent.Children.ToArray())
                foreach (GameObject g in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return g;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        internal Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject g in SelfAndDescendants(includeInactive))
            {
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        internal Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        }

        internal Component[] GetComponents(Type type)
        {
            return ComponentList.Where(c => Live(c) && type.IsInstanceOfType(c)).ToArray();
        }

        internal Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (GameObject g in SelfAndAncestors(includeInactive))
            {
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            Transform t = transformComponent;
            while (t != null)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
                t = t.parent;
            }
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T), false);
        }

        /// <summary>
        /// The options argument is ignored, so a message that no script receives passes silently
        /// even with RequireReceiver, where Unity logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (Component c in ComponentList.ToArray())
                if (c is MonoBehaviour && Live(c)) Lifecycle.SendMessage((MonoBehaviour)c, methodName, value);
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in SceneRegistry.GameObjects.ToArray())
                {
                    if (go.destroyed || go.transform.parent != null || go.name != first || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in SceneRegistry.GameObjects.ToArray())
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return SceneRegistry.GameObjects.Where(g => !g.destroyed && g.activeInHierarchy && g.tagValue == tag).ToArray();
        }

        internal override void DestroyInternal()
        {
            base.DestroyInternal();
            SceneRegistry.GameObjects.Remove(this);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
