// Stands in for the engine's UnityEngine.UI layout system: layout elements, the horizontal, vertical
// and grid layout groups, the content size fitter, LayoutUtility and LayoutRebuilder. Groups place
// their children from the children's minimum and preferred sizes, with padding and spacing, as the
// engine does (children's sizes are not forced; flexible space is not handed out).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>What the layout reads from a component: its sizes, and which element wins.</summary>
    internal interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        int layoutPriority { get; }
    }

    /// <summary>A component that places rects: a group places its children, a fitter its own rect.</summary>
    internal interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    internal interface ILayoutGroup : ILayoutController { }

    internal interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    /// <summary>Overrides the sizes a layout group reads from an object; -1 means not set.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;

        public virtual bool ignoreLayout { get { return m_IgnoreLayout; } set { m_IgnoreLayout = value; SetDirty(); } }
        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; SetDirty(); } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; SetDirty(); } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; SetDirty(); } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; SetDirty(); } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; SetDirty(); } }
        int ILayoutElement.layoutPriority { get { return 1; } }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        protected void SetDirty()
        {
            if (IsActive())
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }

    /// <summary>Reads the layout sizes of an object: the highest-priority element that sets a value wins.</summary>
    public static class LayoutUtility
    {
        public static float GetMinWidth(RectTransform rect) { return GetLayoutProperty(rect, e => e.minWidth, 0f); }

        internal static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetMinWidth(rect) : GetLayoutProperty(rect, e => e.minHeight, 0f);
        }

        /// <summary>The preferred size, never below the minimum.</summary>
        internal static float GetPreferredSize(RectTransform rect, int axis)
        {
            float preferred = GetLayoutProperty(rect, e => axis == 0 ? e.preferredWidth : e.preferredHeight, 0f);
            return Mathf.Max(GetMinSize(rect, axis), preferred);
        }

        internal static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
                return 0f;
            float result = defaultValue;
            int priority = int.MinValue;
            foreach (Component component in rect.GetComponents<Component>())
            {
                ILayoutElement element = component as ILayoutElement;
                if (element == null)
                    continue;
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                    continue;
                float value = property(element);
                if (value < 0f)
                    continue;
                if (element.layoutPriority > priority)
                {
                    priority = element.layoutPriority;
                    result = value;
                }
                else if (element.layoutPriority == priority && value > result)
                {
                    result = value;
                }
            }
            return result;
        }
    }

    /// <summary>Runs the layout of a rect and everything under it: sizes are gathered from the
    /// children up, then controllers place from the parent down, first horizontally, then vertically.</summary>
    public static class LayoutRebuilder
    {
        private static bool _rebuilding;

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            bool outer = !_rebuilding;
            _rebuilding = true;
            try
            {
                CalculateInputs(layoutRoot, 0);
                ApplyControllers(layoutRoot, 0);
                CalculateInputs(layoutRoot, 1);
                ApplyControllers(layoutRoot, 1);
            }
            finally
            {
                if (outer)
                    _rebuilding = false;
            }
        }

        /// <summary>The engine rebuilds before the next frame is drawn; here the rebuild runs at once.
        /// Changes made by the layout pass itself do not start another pass.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || _rebuilding)
                return;
            RectTransform root = rect;
            for (Transform parent = rect.parent; parent is RectTransform; parent = parent.parent)
            {
                bool isGroup = false;
                foreach (Component c in parent.GetComponents<Component>())
                    if (c is ILayoutGroup && c is Behaviour b && b.isActiveAndEnabled)
                        isGroup = true;
                if (!isGroup)
                    break;
                root = (RectTransform)parent;
            }
            if (root.gameObject.activeInHierarchy)
                ForceRebuildLayoutImmediate(root);
        }

        private static void CalculateInputs(RectTransform rect, int axis)
        {
            if (!rect.gameObject.activeInHierarchy)
                return;
            for (int i = 0; i < rect.childCount; i++)
            {
                RectTransform child = rect.GetChild(i) as RectTransform;
                if (child != null)
                    CalculateInputs(child, axis);
            }
            foreach (Component c in rect.GetComponents<Component>())
            {
                ILayoutElement element = c as ILayoutElement;
                if (element == null || (c is Behaviour b && !b.isActiveAndEnabled))
                    continue;
                if (axis == 0)
                    element.CalculateLayoutInputHorizontal();
                else
                    element.CalculateLayoutInputVertical();
            }
        }

        private static void ApplyControllers(RectTransform rect, int axis)
        {
            if (!rect.gameObject.activeInHierarchy)
                return;
            foreach (Component c in rect.GetComponents<Component>())
            {
                ILayoutController controller = c as ILayoutController;
                if (controller == null || (c is Behaviour b && !b.isActiveAndEnabled))
                    continue;
                if (axis == 0)
                    controller.SetLayoutHorizontal();
                else
                    controller.SetLayoutVertical();
            }
            for (int i = 0; i < rect.childCount; i++)
            {
                RectTransform child = rect.GetChild(i) as RectTransform;
                if (child != null)
                    ApplyControllers(child, axis);
            }
        }
    }

    /// <summary>The base of the layout groups: gathers the active children and places them.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalMinSize;
        private Vector2 m_TotalPreferredSize;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; SetDirty(); }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; SetDirty(); }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected List<RectTransform> rectChildren
        {
            get { return m_RectChildren; }
        }

        /// <summary>Gathers the active children that do not ignore layout.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            RectTransform rect = rectTransform;
            for (int i = 0; i < rect.childCount; i++)
            {
                RectTransform child = rect.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy)
                    continue;
                bool ignore = false;
                foreach (Component c in child.GetComponents<Component>())
                    if (c is ILayoutIgnorer ignorer && ignorer.ignoreLayout && (!(c is Behaviour b) || b.isActiveAndEnabled))
                        ignore = true;
                if (!ignore)
                    m_RectChildren.Add(child);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        public virtual float minWidth { get { return m_TotalMinSize.x; } }
        public virtual float preferredWidth { get { return m_TotalPreferredSize.x; } }
        public virtual float minHeight { get { return m_TotalMinSize.y; } }
        public virtual float preferredHeight { get { return m_TotalPreferredSize.y; } }
        int ILayoutElement.layoutPriority { get { return 0; } }

        private protected float GetTotalPreferredSize(int axis) { return axis == 0 ? m_TotalPreferredSize.x : m_TotalPreferredSize.y; }

        /// <summary>Records the group's own sizes along an axis (flexible space is not handed out here).</summary>
        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            if (axis == 0)
            {
                m_TotalMinSize.x = totalMin;
                m_TotalPreferredSize.x = totalPreferred;
            }
            else
            {
                m_TotalMinSize.y = totalMin;
                m_TotalPreferredSize.y = totalPreferred;
            }
        }

        /// <summary>Where the children start along an axis, from the free space and the alignment.</summary>
        private protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float available = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
            float surplus = available - requiredSpace;
            float alignment = GetAlignmentOnAxis(axis);
            return (axis == 0 ? padding.left : padding.top) + surplus * alignment;
        }

        private float GetAlignmentOnAxis(int axis)
        {
            int anchor = (int)childAlignment;
            return axis == 0 ? (anchor % 3) * 0.5f : (anchor / 3) * 0.5f;
        }

        /// <summary>Places a child at a distance from the group's top-left corner along an axis.</summary>
        private protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
                return;
            PlaceChild(rect, axis, pos, size);
        }

        private static void PlaceChild(RectTransform rect, int axis, float pos, float size)
        {
            // Anchored to the top-left corner, as the engine's layout groups do.
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta;
            Vector2 anchored = rect.anchoredPosition;
            if (axis == 0)
            {
                sizeDelta.x = size;
                anchored.x = pos + size * rect.pivot.x;
            }
            else
            {
                sizeDelta.y = size;
                anchored.y = -pos - size * (1f - rect.pivot.y);
            }
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = anchored;
        }

        protected void SetDirty()
        {
            if (IsActive())
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; SetDirty(); }
        }

        /// <summary>Sums the children along the layout axis (with spacing) or takes the largest across it.</summary>
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            float totalMin = combinedPadding;
            float totalPreferred = combinedPadding;
            for (int i = 0; i < rectChildren.Count; i++)
            {
                float min = LayoutUtility.GetMinSize(rectChildren[i], axis);
                float preferred = LayoutUtility.GetPreferredSize(rectChildren[i], axis);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                }
            }
            if (!alongOtherAxis && rectChildren.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, 0f, axis);
        }

        /// <summary>Places the children one after another along the layout axis, each at its preferred size.</summary>
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            bool alongOtherAxis = isVertical ^ (axis == 1);
            if (alongOtherAxis)
            {
                foreach (RectTransform child in rectChildren)
                {
                    float size = LayoutUtility.GetPreferredSize(child, axis);
                    float startOffset = GetStartOffset(axis, size);
                    SetChildAlongAxis(child, axis, startOffset, size);
                }
                return;
            }
            float pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? padding.horizontal : padding.vertical));
            foreach (RectTransform child in rectChildren)
            {
                float size = LayoutUtility.GetPreferredSize(child, axis);
                SetChildAlongAxis(child, axis, pos, size);
                pos += size + spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, false); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, false); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, false); }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical() { CalcAlongAxis(1, true); }
        public override void SetLayoutHorizontal() { SetChildrenAlongAxis(0, true); }
        public override void SetLayoutVertical() { SetChildrenAlongAxis(1, true); }
    }

    /// <summary>Places the children in cells of a fixed size, row after row.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        private enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing = Vector2.zero;
        [SerializeField] private Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] private int m_ConstraintCount = 2;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; SetDirty(); } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); SetDirty(); } }

        private int Columns()
        {
            int count = Mathf.Max(1, rectChildren.Count);
            if (m_Constraint == Constraint.FixedColumnCount)
                return m_ConstraintCount;
            if (m_Constraint == Constraint.FixedRowCount)
                return Mathf.CeilToInt(count / (float)m_ConstraintCount);
            float width = rectTransform.rect.width - padding.horizontal + m_Spacing.x;
            return Mathf.Max(1, Mathf.FloorToInt(width / (m_CellSize.x + m_Spacing.x)));
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            int columns = Columns();
            float size = padding.horizontal + (m_CellSize.x + m_Spacing.x) * columns - m_Spacing.x;
            SetLayoutInputForAxis(size, size, -1f, 0);
        }

        public override void CalculateLayoutInputVertical()
        {
            int rows = Mathf.CeilToInt(rectChildren.Count / (float)Columns());
            float size = padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y;
            SetLayoutInputForAxis(size, size, -1f, 1);
        }

        public override void SetLayoutHorizontal() { SetCells(0); }
        public override void SetLayoutVertical() { SetCells(1); }

        private void SetCells(int axis)
        {
            int columns = Columns();
            int rows = Mathf.CeilToInt(rectChildren.Count / (float)columns);
            float startX = GetStartOffset(0, (m_CellSize.x + m_Spacing.x) * columns - m_Spacing.x);
            float startY = GetStartOffset(1, (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y);
            for (int i = 0; i < rectChildren.Count; i++)
            {
                if (axis == 0)
                    SetChildAlongAxis(rectChildren[i], 0, startX + (m_CellSize.x + m_Spacing.x) * (i % columns), m_CellSize.x);
                else
                    SetChildAlongAxis(rectChildren[i], 1, startY + (m_CellSize.y + m_Spacing.y) * (i / columns), m_CellSize.y);
            }
        }
    }

    /// <summary>Sizes its own rect to the minimum or preferred size of its content.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutController
    {
        private enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public virtual void SetLayoutHorizontal() { Fit(0, m_HorizontalFit); }
        public virtual void SetLayoutVertical() { Fit(1, m_VerticalFit); }

        private void Fit(int axis, FitMode fit)
        {
            RectTransform rect = transform as RectTransform;
            if (fit == FitMode.Unconstrained || rect == null)
                return;
            float size = fit == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors(axis == 0 ? RectTransform.Axis.Horizontal : RectTransform.Axis.Vertical, size);
        }
    }
}
