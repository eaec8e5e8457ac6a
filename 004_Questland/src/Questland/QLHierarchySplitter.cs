/*
 * Moves each direct child of this object out under a per-child holder, named with a prefix and
 * tagged, inside another parent. Each child is wrapped in a new RectTransform that copies this
 * object's position, scale and size, so the child can sit elsewhere in the hierarchy while still
 * following this object. The wrappers are kept in _childrenPositions. Position, scale, alpha and
 * active changes made through this class are mirrored onto them. Unsplit moves the children back
 * and destroys the wrappers, and destroying this object also destroys them.
 */
using System.Collections.Generic;
using UnityEngine;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLHierarchySplitter : MonoBehaviour, ISplittableUI
    {
        public const string TAG = "SplitParent";
        private const string CHILD_PARENT_PREFIX = "__HS_";

        public bool IsSplitted { get; private set; }

        /// <summary>
        /// Holds one wrapper per moved child, created by Split. It is null when nothing is split.
        /// </summary>
        private List<Transform> _childrenPositions;

        /// <summary>
        /// The wrappers live outside this hierarchy, so they only follow this object's active state
        /// through these hooks.
        /// </summary>
        public virtual void OnDisable()
        {
            ChangeChildrenActive(false);
        }

        protected virtual void OnEnable()
        {
            ChangeChildrenActive(true);
        }

        protected virtual void OnDestroy()
        {
            if (_childrenPositions == null)
                return; 

            for (int i = 0; i < _childrenPositions.Count; i++)
                Destroy(_childrenPositions[i].gameObject);

            _childrenPositions = null;
        }

        public virtual void Split(Transform parentTarget)
        {
            if (IsSplitted)
                return;

            _childrenPositions = new List<Transform>();

            RectTransform rect_transform = GetComponent<RectTransform>();

            // Includes inactive objects; the check below keeps only direct children.
            Transform[] child_transforms = GetComponentsInChildren<Transform>(true);
            foreach (Transform child_tr in child_transforms)
            {
                if (child_tr == transform || child_tr.parent != transform)
                    continue;

                string parent_name = CHILD_PARENT_PREFIX + child_tr.name;
                // Holders are found by name, so two splitters with same-named children share one
                // holder under the same parent.
                Transform transform_parent = parentTarget.Find(parent_name); 
                if (transform_parent == null)
                {
                    transform_parent = new GameObject(parent_name).transform;
                    transform_parent.SetParent(parentTarget);
                    transform_parent.localScale = Vector3.one;
                    transform_parent.localPosition = Vector3.zero;
                    transform_parent.tag = TAG; 
                }

                // The wrapper takes this object's name, world position, local scale and sizeDelta,
                // so the moved child lands where it was drawn.
                RectTransform new_transform = new GameObject(transform.name).AddComponent<RectTransform>();
                    new_transform.transform.SetParent(transform_parent);
                    new_transform.transform.localScale = transform.localScale;
                    new_transform.transform.position = transform.position;
                    new_transform.sizeDelta = rect_transform.sizeDelta;

                RectTransform child_rect = child_tr.GetComponent<RectTransform>();
                // Anchored position and scale are saved before reparenting and reapplied
                // afterwards, so the child keeps its placement relative to a wrapper of matching
                // size.
                Vector2 pos = child_rect.anchoredPosition;
                Vector3 scale = child_rect.localScale;
                child_tr.SetParent(new_transform.transform);
                child_rect.localScale = scale;
                child_rect.anchoredPosition = pos;

                // The wrapper copies this object's own active flag at split time.
                new_transform.gameObject.ChangeActive(gameObject.activeSelf);

                _childrenPositions.Add(new_transform);
            }

            IsSplitted = true;
        }

        public void Split()
        {
            Split(transform.parent);
        }

        public void Unsplit()
        {
            if (!IsSplitted || _childrenPositions == null)
                return;

            for (int i = 0; i < _childrenPositions.Count; i++)
            {
                // Only the first child of each wrapper is moved back, and its scale is reset to
                // one rather than restored.
                if (_childrenPositions[i].childCount > 0)
                {
                    Transform child_tr = _childrenPositions[i].GetChild(0);
                        child_tr.SetParent(transform);
                        child_tr.localScale = Vector3.one;
                }
                
                Destroy(_childrenPositions[i].gameObject);
            }

            _childrenPositions = null;
            IsSplitted = false;
        }

        /// <summary>
        /// Each wrapper receives the same value as this object, not an offset from it.
        /// </summary>
        public void ChangeLocalPosition(Vector2 newPosition)
        {
            transform.localPosition = newPosition;
            if (_childrenPositions == null) return;
            for (int i = 0; i < _childrenPositions.Count; i++)
                _childrenPositions[i].localPosition = newPosition;
        }

        public void ChangeAbsolutePosition(Vector2 newPosition)
        {
            transform.position = newPosition;
            if (_childrenPositions == null) return;
            for (int i = 0; i < _childrenPositions.Count; i++)
                _childrenPositions[i].position = newPosition;
        }

        public void ChangeLocalScale(Vector3 localScale)
        {
            transform.localScale = localScale;
            if (_childrenPositions == null)
                return;

            for (int i = 0; i < _childrenPositions.Count; i++)
                _childrenPositions[i].localScale = localScale;
        }

        /// <summary>
        /// Only the wrappers and their contents are faded, through the extension method; this
        /// object itself is left untouched.
        /// </summary>
        public void SetAlphaRecursive(float alpha)
        {
            if (_childrenPositions == null)
                return;
            
            for (int i = 0; i < _childrenPositions.Count; i++)
                _childrenPositions[i].SetAlphaRecursive(alpha);
        }

        /// <summary>
        /// Matches a wrapper by reference, destroys it and drops it from the list. Passing the
        /// moved child instead of its wrapper matches nothing.
        /// </summary>
        public void DestroyChild(Transform child)
        {
            if (_childrenPositions == null || child == null)
                return;

            for (int i = 0; i < _childrenPositions.Count; i++)
            {
                if (_childrenPositions[i] == child)
                {
                    Destroy(_childrenPositions[i].gameObject);
                    _childrenPositions.RemoveAt(i);
                    break;
                }
            }
        }

        protected void ChangeChildrenActive(bool active)
        {
            if (_childrenPositions == null) return;
            for (int i = 0; i < _childrenPositions.Count; i++)
                _childrenPositions[i].gameObject.ChangeActive(active);
        }
    }
}
