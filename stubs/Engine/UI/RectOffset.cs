// Stands in for the engine's RectOffset (the padding of layout groups), in the root namespace.
namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public RectOffset() { }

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
}
