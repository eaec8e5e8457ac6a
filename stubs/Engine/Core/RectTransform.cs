// Stand-in for the engine's UnityEngine.RectTransform: a transform laid out as a rectangle inside
// its parent's rectangle (anchors, pivot, size).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        internal void CopyRectFrom(RectTransform other)
        {
            anchorMinValue = other.anchorMinValue;
            anchorMaxValue = other.anchorMaxValue;
            pivotValue = other.pivotValue;
            sizeDeltaValue = other.sizeDeltaValue;
            anchoredPositionValue = other.anchoredPositionValue;
            localZ = other.localZ;
        }

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { anchorMinValue = value; }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { anchorMaxValue = value; }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { pivotValue = value; }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { sizeDeltaValue = value; }
        }

        Vector2 ParentSize
        {
            get
            {
                RectTransform p = parent as RectTransform;
                if (p != null) return p.rect.size;
                // When there is no RectTransform parent, the screen size is used here. The
                // engine's parent-size lookup gives zero in that case. With stretched anchors from
                // 0 to 1, a size of 200 and a screen 800 wide, SetSizeWithCurrentAnchors stores a
                // sizeDelta.x of -600 here, where the engine stores 200.
                return new Vector2(Screen.width, Screen.height);
            }
        }

        // The anchor reference point inside the parent rectangle, relative to the parent's pivot.
        Vector2 AnchorReference
        {
            get
            {
                RectTransform p = parent as RectTransform;
                Vector2 ps = ParentSize;
                Vector2 pp = p != null ? p.pivot : new Vector2(0.5f, 0.5f);
                Vector2 anchorPoint = new Vector2(
                    Mathf.Lerp(anchorMinValue.x, anchorMaxValue.x, pivotValue.x),
                    Mathf.Lerp(anchorMinValue.y, anchorMaxValue.y, pivotValue.y));
                return new Vector2((anchorPoint.x - pp.x) * ps.x, (anchorPoint.y - pp.y) * ps.y);
            }
        }

        Vector2 anchoredPositionValue;
        float localZ;

        internal override Vector3 localPos
        {
            get
            {
                Vector2 r = AnchorReference;
                return new Vector3(anchoredPositionValue.x + r.x, anchoredPositionValue.y + r.y, localZ);
            }
            set
            {
                Vector2 r = AnchorReference;
                anchoredPositionValue = new Vector2(value.x - r.x, value.y - r.y);
                localZ = value.z;
            }
        }

        public Vector2 anchoredPosition
        {
            get { return anchoredPositionValue; }
            set { anchoredPositionValue = value; }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                // a canvas at the top of the hierarchy covers the screen, as the engine sizes it
                if (!(parent is RectTransform) && gameObject != null && gameObject.GetComponent<Canvas>() != null)
                    return new Rect(-pivotValue.x * ps.x, -pivotValue.y * ps.y, ps.x, ps.y);
                Vector2 size = new Vector2(
                    ps.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x,
                    ps.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y);
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDeltaValue, pivotValue); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDeltaValue -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDeltaValue += offset;
                anchoredPosition += Vector2.Scale(offset, pivotValue);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = sizeDeltaValue;
            Vector2 ps = ParentSize;
            float parentExtent = i == 0 ? ps.x : ps.y;
            sd[i] = size - parentExtent * (anchorMaxValue[i] - anchorMinValue[i]);
            sizeDeltaValue = sd;
        }

        /// <summary>
        /// The array's length is never checked here, so an array with fewer than four elements
        /// throws. The engine reports an error and returns instead.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
