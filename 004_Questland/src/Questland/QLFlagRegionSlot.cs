/*
 * Builds a list of selectable flags for one region and can scroll the list so the preselected flag
 * is in view. Setup stores the callback and the lowercased name to preselect, loads the region's
 * flag names on the first call, then walks those names. For each name it reuses or creates a
 * sub-slot, marks the match as selected and activates it. The scroll happens at most once per
 * Setup call, and IsScrolledToSlot reports whether it happened.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLFlagRegionSlot : MonoBehaviour
    {
        [SerializeField] private GameObject _slotPrefab;
        [SerializeField] private FlagRegion _region;

        [SerializeField] private Transform _slotsParent;
        [SerializeField] private ScrollRectEx _scrollRect;
        [SerializeField] private RectTransform _viewport;

        private System.Action<string> _onSelected;
        /// <summary>
        /// Filled on the first Setup and kept for every later call.
        /// </summary>
        private HashSet<string> _textureNames;
        private string _selectOnStart;

        /// <summary>
        /// Sub-slots keyed by flag name. They survive across Setup calls, so a later Setup reuses
        /// the same objects.
        /// </summary>
        private readonly Dictionary<string, QLFlagRegionSubSlot> _slots = new Dictionary<string, QLFlagRegionSubSlot>();

        public bool IsScrolledToSlot { get; private set; }

        public void Setup(System.Action<string> onSelected, string selectOnStart, bool scrollToFlag)
        {
            IsScrolledToSlot = false;

            _onSelected = onSelected;
            // The comparison in SetSlots is exact, so only flag names stored in lowercase can
            // match this value.
            _selectOnStart = selectOnStart.ToLower();

            LoadTextures();
            SetSlots(scrollToFlag);
        }

        private void LoadTextures()
        {
            if (_textureNames != null) { return; }

            _textureNames = ResourceLoader.LoadFlags(_region);
        }

        private void SetSlots(bool scrollToFlag = false)
        {
            foreach (string flagName in _textureNames)
            {
                var slot = GetSlot(flagName);
                bool isSelected = _selectOnStart == flagName;
                slot.Setup(flagName, _onSelected, isSelected);

                slot.gameObject.Activate();

                if (scrollToFlag && isSelected && !IsScrolledToSlot)
                {
                    ScrollTo(slot.gameObject);
                    IsScrolledToSlot = true;
                }
            }
        }

        private QLFlagRegionSubSlot GetSlot(string flagCode)
        {
            if (_slots.ContainsKey(flagCode))
            {
                return _slots[flagCode];
            }

            GameObject slotObject = Instantiate(_slotPrefab, _slotsParent, false);
            return _slots[flagCode] = slotObject.GetComponent<QLFlagRegionSubSlot>();
        }

        private void ScrollTo(GameObject obj)
        {
            // Canvases and layout are rebuilt first so the positions of newly activated slots are
            // current before they are measured.
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.content);

            RectTransform content = _scrollRect.content;
            Vector2 pos = content.anchoredPosition;
            // Takes the slot's vertical distance from the content origin in scroll-rect space and
            // adds half the viewport height. The result is clamped to the scrollable range. For
            // example, with content 1000 high, a viewport 400 high and a slot 300 below the
            // origin, this gives 300 + 200 = 500, which lies within 0..600.
            pos.y = ((Vector2) _scrollRect.transform.InverseTransformPoint(content.position)
                     - (Vector2) _scrollRect.transform.InverseTransformPoint(obj.transform.position)).y
                    + _viewport.sizeDelta.y / 2;
            pos.y = Mathf.Clamp(pos.y, 0, Mathf.Abs(content.sizeDelta.y - _viewport.sizeDelta.y));

            float offset = _viewport.sizeDelta.y / 2;
            // Any result within half a viewport of the top snaps to 0. With a 400 viewport, a
            // value of 150 becomes 0.
            if (pos.y <= offset)
            {
                pos.y = 0;
            }

            content.anchoredPosition = pos;
        }
    }
}
