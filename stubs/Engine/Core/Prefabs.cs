// Part of the engine stand-in: the prefabs that the game loads from its resources and asset bundles
// don't exist here. The host (the start program, a test) registers a blank prefab for a resource
// path, naming the script that the prefab holds: an inactive object carrying that script, each of
// the script's serialized object references a blank child object (with a component of the field's
// type; a serialized list or array is empty, as the engine loads one), so that the script's own code
// runs. Resources.Load hands the prefab out; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Prefabs
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, GameObject> registered = new Dictionary<string, GameObject>();
        // The blank prefabs: kept inactive so that no script of theirs runs, while their copies come
        // out active, as copies of an asset do.
        static readonly HashSet<GameObject> assets = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Registers a blank prefab holding the script under the resource path; one saved inactive
        /// (active false) gives inactive copies, which their user enables.
        /// </summary>
        public static GameObject Register(string path, Type script, bool active = true)
        {
            GameObject prefab = Create(script);
            if (!active) assets.Remove(prefab);
            prefab.name = System.IO.Path.GetFileName(path);
            registered[path] = prefab;
            return prefab;
        }

        /// <summary>A blank prefab (a user interface object) holding the script, not registered.</summary>
        public static GameObject Create(Type script)
        {
            GameObject prefab = new GameObject(script.Name);
            prefab.SetActive(false);
            assets.Add(prefab);
            prefab.AddComponent<RectTransform>();
            Fill(prefab.GetComponent(script) ?? prefab.AddComponent(script), 0);
            return prefab;
        }

        internal static bool IsAsset(GameObject go)
        {
            return assets.Contains(go);
        }

        internal static GameObject Find(string path)
        {
            GameObject prefab;
            return registered.TryGetValue(path, out prefab) && prefab != null ? prefab : null;
        }

        static void Fill(Component script, int depth)
        {
            for (Type t = script.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        || f.IsDefined(typeof(NonSerializedAttribute), false) || f.GetValue(script) != null)
                        continue;
                    if (f.FieldType.IsArray) { f.SetValue(script, Array.CreateInstance(f.FieldType.GetElementType(), 0)); continue; }
                    if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(script, Activator.CreateInstance(f.FieldType)); continue; }
                    Object value = Placeholder(script.transform, f.Name, f.FieldType, depth);
                    if (value != null) f.SetValue(script, value);
                }
            }
        }

        // A blank child object (a user interface object, as the prefab) for a reference to a game
        // object, a transform or a component that can be added; a reference named as a prefab or
        // template gets a blank object of its own, inactive and outside the hierarchy, as an asset.
        // Other references (art, abstract types) stay empty.
        static Object Placeholder(Transform parent, string name, Type type, int depth)
        {
            bool isObject = type == typeof(GameObject);
            if (!isObject && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)) return null;
            GameObject child = new GameObject(name);
            RectTransform rect = child.AddComponent<RectTransform>();
            string lower = name.ToLowerInvariant();
            if (lower.Contains("prefab") || lower.Contains("template"))
            {
                child.SetActive(false);
                assets.Add(child);
            }
            else child.transform.SetParent(parent, false);
            if (isObject) return child;
            if (type == typeof(Transform) || type == typeof(RectTransform)) return rect;
            Component component = child.GetComponent(type) ?? child.AddComponent(type);
            if (depth < 2 && component is MonoBehaviour) Fill(component, depth + 1);
            return component;
        }
    }
}
