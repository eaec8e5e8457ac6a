// Stands in for the engine's UnityEngine.UI.Mask (clips its children to its graphic) and
// GraphicRaycaster (finds the graphics under the pointer for a canvas). Both only keep their
// settings: nothing is drawn and no pointer is traced here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour { }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>The camera the canvas is drawn with; none for an overlay canvas.</summary>
        public virtual Camera eventCamera
        {
            get { return null; }
        }
    }
}
