/*
 * Graphic raycaster that reports the serialized camera as its event camera.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLGraphicRaycaster : GraphicRaycaster
    {
        [SerializeField]
        private Camera _camera;

        override public Camera eventCamera
        {
            get
            {
                return _camera;
            }
        }
    }
}
