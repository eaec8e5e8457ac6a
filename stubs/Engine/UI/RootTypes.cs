// Stands in for the engine's UI-side types of the root namespace: CanvasRenderer (the per-graphic
// renderer, keeping its alpha and what is set on it), RectOffset (layout padding), TextAnchor and
// TouchScreenKeyboard (no on-screen keyboard ever shows).
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    [System.Serializable]
    public class RectOffset
    {
        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public int horizontal
        {
            get { return left + right; }
        }

        public int vertical
        {
            get { return top + bottom; }
        }
    }

    /// <summary>Draws a UI graphic; here it keeps its alpha, mesh and material and draws nothing.</summary>
    public sealed class CanvasRenderer : Component
    {
        private float _alpha = 1f;

        public float GetAlpha()
        {
            return _alpha;
        }

        public void SetAlpha(float alpha)
        {
            _alpha = alpha;
        }

        public void Clear()
        {
            _mesh = null;
        }

        private Mesh _mesh;
        private Material _material;
        private Texture _texture;

        public void SetMesh(Mesh mesh)
        {
            _mesh = mesh;
        }

        public void SetMaterial(Material material, Texture texture)
        {
            _material = material;
            _texture = texture;
        }
    }

    /// <summary>The on-screen keyboard of phones; none ever shows on this machine.</summary>
    public class TouchScreenKeyboard
    {
        public enum Status
        {
            Visible = 0,
            Done = 1,
            Canceled = 2,
            LostFocus = 3
        }

        public static bool visible
        {
            get { return false; }
        }

        public Status status { get; private set; } = Status.LostFocus;
    }
}
