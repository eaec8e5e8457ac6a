/*
 * A layout group that places active children one after another along one row or column, starting
 * at the top-left padding corner and separated by Spacing. Each child is anchored to the top-left
 * and, with Expand, stretched across the group's cross axis. With AutoFit, the group resizes
 * itself along the flow axis to fit what it placed. Unity's layout system calls
 * SetLayoutHorizontal and SetLayoutVertical, and both run the same full placement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [AddComponentMenu("Layout/QL Flow Layout Group")]
    public class QLFlowLayoutGroup : LayoutGroup
    {
        public enum FlowDirection { Horizontal, Vertical }

        public FlowDirection Direction = FlowDirection.Horizontal;
        public float Spacing = 0f;
        public bool AutoFit = false;
        [Header("Child options")]
        [Space(2)]
        public bool Expand = false;


        /// <summary>
        /// The base horizontal pass runs first so rectChildren is filled before GetMinWidth reads
        /// it. The result reports the widest child minimum plus horizontal padding as the axis 0
        /// minimum, with -1 for preferred and flexible.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
            CalculateLayoutInputHorizontal();

            float width = GetMinWidth() + padding.left + padding.right;

            SetLayoutInputForAxis(width, -1, -1, 0);
        }

        public override void SetLayoutHorizontal() { SetLayout(); }
        public override void SetLayoutVertical() { SetLayout(); }

        public void SetLayout()
        {
            List<RectTransform> childs = GetChilds();

            Vector2 pos_insert;
            pos_insert = new Vector2();

            bool is_horizontal = Direction == FlowDirection.Horizontal;

            pos_insert.x += padding.left;
            pos_insert.y -= padding.top;

            for (int i = 0; i < childs.Count; i++)
            {
                RectTransform rect = childs[i];

                float width = rect.rect.width;
                float height = rect.rect.height;

                rect.anchorMin = Vector2.up;
                rect.anchorMax = Vector2.up;

                rect.sizeDelta = Expand
                               ? (is_horizontal
                                 ? new Vector2(width, rectTransform.rect.height)
                                 : new Vector2(rectTransform.rect.width, height))
                               : new Vector2(width, height);

                // The x offset is pivot.x times the child's width. For example, pivot 0.5 and
                // width 40 at insert x 10 give an anchored x of 30.
                rect.anchoredPosition = new Vector2(pos_insert.x + rect.pivot.x * rect.rect.width,
                                                    pos_insert.y - (rect.pivot.y + (1 - rect.pivot.y) * rect.rect.height));


                // The step uses the width or height read before sizeDelta was set. Expand only
                // changes the cross axis, so the step along the flow axis is unaffected.
                pos_insert.x += is_horizontal ? width + Spacing : 0;
                pos_insert.y -= is_horizontal ? 0 : height + Spacing;
            }

            // The new size is the final insert offset: the leading padding plus each child size
            // and Spacing, including one trailing Spacing. No right or bottom padding is added.
            if (AutoFit)
                rectTransform.SetSizeWithCurrentAnchors(is_horizontal ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical,
                                                        is_horizontal ? pos_insert.x : -pos_insert.y);
        }

        /// <summary>
        /// Collects direct children whose own active flag is set, in sibling order.
        /// </summary>
        private List<RectTransform> GetChilds()
        {
            List<RectTransform> childs = new List<RectTransform>();
            for (int i = 0, rect_children_count = rectTransform.childCount; i < rect_children_count; i++)
            {
                Transform child = rectTransform.GetChild(i);
                if (child.gameObject.activeSelf)
                    childs.Add(child as RectTransform);
            }

            return childs;
        }

        /// <summary>
        /// Returns the largest minimum width among rectChildren, or 0 when there are none.
        /// </summary>
        private float GetMinWidth()
        {
            float width = 0;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                float min = LayoutUtility.GetMinWidth(rectChildren[i]);
                width = Mathf.Max(min, width);
            }

            return width;
        }
    }
}
