/*
 * Every frame, in edit mode as well as play mode, copies the serialized float and color into the
 * named properties of the sibling Image's material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [ExecuteInEditMode()]
    [RequireComponent(typeof(Image))]
    public class ImageMaterialAnimator : MonoBehaviour
    {
        public string ColorName;
        public Color ColorValue;

        public string FloatName;
        public float FloatValue;

        private Image _image;

        void OnEnable()
        {
            _image = GetComponent<Image>();
        }

        void Update()
        {
            // An empty name skips that property, so either one can be driven alone.
            if (!string.IsNullOrEmpty(FloatName))
                _image.material.SetFloat(FloatName, FloatValue);

            if (!string.IsNullOrEmpty(ColorName))
                _image.material.SetColor(ColorName, ColorValue);
        }
    }
}
