// Part of the engine stand-in: Object.Instantiate. A game object is cloned with its components and
// children; the serialized fields of each script (public and [SerializeField] ones) are copied, and
// references to objects inside the cloned hierarchy are pointed at their clones, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object Skip = new object();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject;
            if (sourceGo == null && original is Component) sourceGo = ((Component)original).gameObject;
            if (sourceGo == null) return CloneAsset(original);

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            GameObject root = CloneTree(sourceGo, map, true);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                Component src = pair.Key as Component;
                if (src == null || src is Transform) continue;
                Component dst = (Component)pair.Value;
                CopyFields(src, dst, map, 0);
                if (src is Behaviour) ((Behaviour)dst).enabledFlag = ((Behaviour)src).enabledFlag;
            }
            root.name = sourceGo.name + "(Clone)";
            Transform rt = root.transform;
            Transform st = sourceGo.transform;
            if (position.HasValue)
            {
                if (parent != null) rt.SetParent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null)
            {
                rt.SetParent(parent, false);
                if (worldPositionStays)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            else
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            root.activeSelfFlag = sourceGo.activeSelfFlag || Prefabs.IsAsset(sourceGo);
            if (root.activeInHierarchy) Lifecycle.HierarchyActiveChanged(root, true);
            return map[original];
        }

        // Builds the clone hierarchy; the root stays inactive until it is fully set up, so no
        // script runs before its fields are copied.
        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, bool isRoot)
        {
            Transform st = source.transform;
            Transform t;
            if (st is RectTransform)
            {
                RectTransform r = new RectTransform();
                r.CopyRectFrom((RectTransform)st);
                t = r;
            }
            else t = new Transform();
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (!(st is RectTransform)) t.localPosition = st.localPosition;
            GameObject go = new GameObject(source.name, t);
            // inactive until it is parented under the (inactive) root, so no script of it runs early
            go.activeSelfFlag = false;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[st] = t;
            foreach (Component c in source.ComponentList.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.ComponentList.Add(copy);
                map[c] = copy;
                Lifecycle.ComponentAdded(copy);
            }
            foreach (Transform child in st.Children.ToArray())
            {
                if (child.destroyed) continue;
                GameObject childCopy = CloneTree(child.gameObject, map, false);
                childCopy.transform.SetParent(t, false);
                childCopy.activeSelfFlag = child.gameObject.activeSelfFlag;
            }
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is Material)
            {
                copy = new Material((Material)original);
            }
            else if (original is ScriptableObject)
            {
                // a scriptable object's serialized fields are copied as for a script
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceComparer.Instance), 0);
            }
            else
            {
                // Every field is copied as it is, so an array or other reference held by the
                // original is shared with the copy, while the engine's copy of an asset is
                // independent of its source.
                copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(FieldFlags))
                        f.SetValue(copy, f.GetValue(original));
                copy.InitAsClone();
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // What the engine's serializer does to a new script: its serialized fields of string, array,
        // list and serializable class type are never null (object references stay null).
        internal static void FillSerializedDefaults(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject)
                 && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly) break;
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (!Serialized(f, false) || f.GetValue(target) != null) continue;
                    object value = DefaultFor(f.FieldType, depth);
                    if (value != null) f.SetValue(target, value);
                }
            }
        }

        static object DefaultFor(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || depth > 6) return null;
            if (type.IsArray && type.GetArrayRank() == 1) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsClass && !type.IsGenericTypeDefinition && type.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(type)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object o = Activator.CreateInstance(type, true);
                FillSerializedDefaults(o, depth + 1);
                return o;
            }
            return null;
        }

        static bool Serialized(FieldInfo f, bool engineType)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (engineType) return true;
            if (f.IsInitOnly) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (!Serialized(f, engineType)) continue;
                    object value = CopyValue(f.GetValue(src), map, depth);
                    if (value != Skip) f.SetValue(dst, value);
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null stays null on the clone. The engine's serializer has no null for strings,
            // arrays, lists or serializable classes, so it would give the clone an empty value
            // instead.
            if (v == null) return null;
            Object o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type type = v.GetType();
            // Any struct is returned as one boxed copy, so an object reference inside it is not
            // pointed at its clone and a list inside it is shared. The engine copies a
            // [Serializable] struct field by field, with references remapped, and leaves a struct
            // without that attribute at its default.
            if (type.IsPrimitive || type.IsEnum || v is string || type.IsValueType) return v;
            if (depth > 8) return v;
            Array array = v as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object e = CopyValue(array.GetValue(i), map, depth + 1);
                    copy.SetValue(e == Skip ? null : e, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)v)
                {
                    object e = CopyValue(item, map, depth + 1);
                    list.Add(e == Skip ? null : e);
                }
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                // The copy takes the value's runtime type, so a derived instance in a base-typed
                // field stays derived. Without SerializeReference, the engine serializes by the
                // field's declared type and would make a base-type object.
                object copy = Activator.CreateInstance(type, true);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }

        sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
        }
    }
}
