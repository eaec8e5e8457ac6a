// Stand-in for the engine's UnityEngine.Transform: position, rotation and scale of a game object and
// its place in the parent/children hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> Children = new List<Transform>();
        Vector3 localPosField = Vector3.zero;

        internal virtual Vector3 localPos
        {
            get { return localPosField; }
            set { localPosField = value; }
        }
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        protected internal Transform()
        {
        }

        internal void CopyFrom(Transform other)
        {
            localPos = other.localPos;
            localRot = other.localRot;
            localScl = other.localScl;
        }

        // Puts this transform where the other one stood in the hierarchy (used when a transform
        // becomes a rect transform).
        internal void ReplaceWith(Transform other)
        {
            other.parentTransform = parentTransform;
            if (parentTransform != null)
            {
                int i = parentTransform.Children.IndexOf(this);
                parentTransform.Children[i] = other;
            }
            foreach (Transform c in Children)
            {
                c.parentTransform = other;
                other.Children.Add(c);
            }
            Children.Clear();
            parentTransform = null;
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            if (ReferenceEquals(p, null) == false && p.destroyed) p = null;
            for (Transform t = p; t != null; t = t.parentTransform)
                if (t == this) return;
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.Children.Remove(this);
            parentTransform = p;
            if (p != null) p.Children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            OnParentChanged();
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) Lifecycle.HierarchyActiveChanged(gameObject, isActive);
        }

        internal virtual void OnParentChanged()
        {
        }

        static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        internal void DetachFromParent()
        {
            if (parentTransform != null) parentTransform.Children.Remove(this);
            parentTransform = null;
        }

        public int childCount
        {
            get { return Children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= Children.Count) throw new IndexOutOfRangeException("Transform child out of bounds");
            return Children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(Children).GetEnumerator();
        }

        public Transform Find(string n)
        {
            string[] parts = n.Split('/');
            Transform t = this;
            foreach (string part in parts)
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.parentTransform; if (t == null) return null; continue; }
                Transform found = null;
                foreach (Transform c in t.Children)
                    if (!c.destroyed && c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public int GetSiblingIndex()
        {
            return parentTransform == null ? SceneRoots.IndexOf(this) : parentTransform.Children.IndexOf(this);
        }

        /// <summary>
        /// For a root transform, one with no parent, this does nothing, so the order that
        /// GetSiblingIndex reports for roots stays unchanged; Unity, by contrast, reorders root
        /// objects in the scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            List<Transform> list = parentTransform == null ? null : parentTransform.Children;
            if (list == null) return;
            list.Remove(this);
            index = Math.Max(0, Math.Min(index, list.Count));
            list.Insert(index, this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        internal static List<Transform> SceneRoots
        {
            get
            {
                List<Transform> roots = new List<Transform>();
                foreach (GameObject g in SceneRegistry.GameObjects)
                    if (!g.destroyed && g.transform.parentTransform == null) roots.Add(g.transform);
                return roots;
            }
        }

        // ---- local values ----

        internal Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRot) * (v - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        public void Rotate(float x, float y, float z)
        {
            localRotation = localRotation * Quaternion.Euler(x, y, z);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        /// <summary>
        /// This is a plain flag in this stub: no setter of position, rotation, scale or parent ever
        /// sets it. Unity sets hasChanged to true whenever the transform changes.
        /// </summary>
        public bool hasChanged { get; set; }
    }
}
