/*
 * A horizontal recycling grid. Items fill columns top to bottom, GetRowsCount (_columns) items per
 * column, and the columns run left to right, while only a limited pool of widgets is created.
 * Reposition computes every slot position into _targets, sets the content size and places widgets.
 * LateUpdate compares the positioner's horizontal offset with _initialPosition and rotates
 * _createdBehaviours so the pool order follows the first visible item, tracked in SkipItemsCount.
 * These fields are inherited and shared with the base grid.
 */
using System;
using UnityEngine;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLHorizontalLoopGrid : QLLoopGrid
    {
        private int _calculatedColumns = 0;

        public override void ResetPositioner()
        {
            if (_positioner != null)
            {
                // Records the positioner's current position, shifted by _repositionOffset on x, as
                // the zero-scroll reference for LateUpdate.
                _initialPosition = _positioner.localPosition;

                _initialPosition += new Vector3(_repositionOffset, 0f, 0f);
            }
            
            Reposition(false);
        }

        protected override void LateUpdate()
        {
            if (_positioner == null || _createdBehaviours.Count == 0)
                return;

            Vector3 childrenOffset = _positioner.localPosition - _initialPosition;

            // Negative, so a leftward positioner offset gives a positive column count. For
            // example, slot 100, padding 10 and offset -250 give 2 whole columns; with 3 items per
            // column, 6 items are skipped.
            float childrenLenght = -(_slotSize.x + _padding);

            int skip_count = (int)(childrenOffset.x/childrenLenght);
            // Offsets to the right of the start clamp to zero.
            if (skip_count < 0)
                skip_count = 0;

            skip_count *= GetRowsCount();

            if (SkipItemsCount != skip_count)
            {
                var diff = Mathf.Abs(SkipItemsCount - skip_count);

                // Moving forward sends widgets from the front of the pool to the back, one per
                // skipped item; moving back does the reverse.
                if (SkipItemsCount < skip_count)
                {
                    for (int i = 0; i < diff; i++)
                    {
                        var bh = _createdBehaviours[0];
                        _createdBehaviours.RemoveAt(0);
                        _createdBehaviours.Add(bh);
                    }
                }
                else
                {
                    for (int i = 0; i < diff; i++)
                    {
                        int e = _createdBehaviours.Count - 1;
                        var bh = _createdBehaviours[e];
                        _createdBehaviours.RemoveAt(e);
                        _createdBehaviours.Insert(0, bh);
                    }
                }

                SkipItemsCount = skip_count;
                
                SetPositions();

                if (OnPositionsSetDelegate != null)
                    OnPositionsSetDelegate();
            }
        }

        public override void Reposition(bool refreshChilds = false)
        {
            // The == null check catches a Unity object that has already been destroyed.
            if (this == null || this.Destroyed())
                return;

            UpdateForCurrentRatio();
            SetContent();

            _targets.Clear();
            _maxX = 0.0f;
            _minY = 0.0f;
            _rows = 1;
            _totalSize = Vector2.zero;

            int x = 0;

            var maxY = _content.rect.yMax;
            var pos = new Vector3();
            var previousSize = new Vector2();
            var prevPos = new Vector3();

            // The layout always covers at least MinCount slots, even when there are fewer items.
            var maxItemsCount = Mathf.Max(MinCount, _items.Count);

            for (int c = maxItemsCount; c < _createdBehaviours.Count; c++)
            {
                RectTransform rt = null;
                if (_widgets.TryGetValue(_createdBehaviours[c], out rt))
                {
                    _widgets[_createdBehaviours[c]].gameObject.Activate();
                }
            }

            float rowMaxHeight = 0;

            for (int i = 0; i < maxItemsCount; i++)
            {
                // Widgets are created lazily, and only for the first _maxVisibleItems slots; later
                // slots get positions but no widgets of their own.
                if (i < _maxVisibleItems && i >= _createdBehaviours.Count)
                {
                    if (OnGridItemCreateDelegate != null)
                    {
                        var w = OnGridItemCreateDelegate();

                        _createdBehaviours.Add(w);
                        _widgets[w] = w.GetComponent<RectTransform>();

                        w.transform.SetParent(transform);

                        w.transform.localScale = Vector3.one;
                        w.transform.localPosition = Vector3.zero;
                    }
                    else
                    {
                        Log.Message(MessageType.Warning, "`OnGridItemCreateDelegate` delegate is not set!");
                    }
                }

                if (i == 0)
                {
                    pos.x = x + _slotSize.x / 2f;
                    pos.y = maxY - _slotSize.y / 2f;

                    _totalSize.x = _slotSize.x + _padding;
                    _totalSize.y = _slotSize.y + _padding;
                }
                else if (QLGrid.IsDivisble(i, GetRowsCount())) // Row fit
                {
                    pos.y = maxY - _slotSize.y / 2f;
                    pos.x = prevPos.x + previousSize.x / 2f + _slotSize.x / 2f + _padding;
                    _calculatedColumns++;

                    _totalSize.x += _slotSize.x + _padding;
                    // _totalSize.y measures the current column's height, and rowMaxHeight keeps
                    // the tallest column seen so far.
                    rowMaxHeight = Mathf.Max(rowMaxHeight, _totalSize.y);
                    _totalSize.y = 0;
                }
                else
                {
                    pos.y = prevPos.y - previousSize.y / 2f - _slotSize.y / 2f - _padding;
                    _totalSize.y += _slotSize.y + _padding;
                }

                _maxX = Mathf.Max(_maxX, pos.x);
                _minY = Mathf.Min(_minY, pos.y);

                _targets.Add(pos);
                prevPos = pos;
                previousSize = _slotSize;
            }

            // Calculating needed height
            _totalSize.y = Mathf.Max(rowMaxHeight, _totalSize.y);

            // An active trailing object widens the content by its own width and is pinned at
            // anchored position zero.
            if (_lastObject != null && _lastObject.gameObject.activeSelf)
            {
                _totalSize.x += _lastObject.rect.width;

                _lastObject.anchoredPosition = Vector2.zero;
            }

            SetContentSize();
            SetPositions();
        }

        private int GetRowsCount()
        {
            return _columns;
        }
    }
}
