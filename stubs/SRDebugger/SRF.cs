// Stand-in for SRF, the helper library that ships with SRDebugger: transform helpers, its
// service manager and its flow layout group.
using UnityEngine;
using UnityEngine.UI;

namespace SRF
{
    public static class SRFTransformExtensions
    {
        /// <summary>Destroys every child object; as with Object.Destroy, they go at the end of the frame.</summary>
        public static void DestroyChildren(this Transform t)
        {
            foreach (Transform child in t)
            {
                Object.Destroy(child.gameObject);
            }
        }
    }
}

namespace SRF.Service
{
    /// <summary>SRF's service locator; imported by the code, no member of it is used.</summary>
    public static class SRServiceManager
    {
    }
}

namespace SRF.UI.Layout
{
    /// <summary>
    /// Lays its children out in rows that wrap; Spacing is the gap between them. Nothing is laid
    /// out on screen here.
    /// </summary>
    public class FlowLayoutGroup : LayoutGroup
    {
        public float Spacing;

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }
}
