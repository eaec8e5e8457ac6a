/*
 * Adjusts a RectTransform's scale, size and local position to the current screen aspect ratio, in
 * edit mode as well as at runtime. ScreenRatioSetting picks two presets and a blend factor for the
 * current ratio, and values are interpolated between them. Scaling, rect resizing and moving are
 * each enabled separately and per axis, and a disabled axis falls back to the initial values. The
 * initial values are captured on the first OnEnable while _readInitailValues is true and are then
 * serialized; setting the flag again recaptures them on the next enable.
 */
using System;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class QLRatioScaleHelper : MonoBehaviour
    {
        /// <summary>
        /// Holds the targets for one screen ratio; the ScreenRatioSetting base handles matching it
        /// against the screen.
        /// </summary>
        [Serializable]
        public class RatioPreset : ScreenRatioSetting
        {
            public Vector2 RectSizeDelta;
            public Vector2 Destination;
            /// <summary>
            /// Defaults to 1 so a preset without a scale setting leaves the size unchanged.
            /// </summary>
            public float ScaleValue = 1;
        }

        [SerializeField]
        private RectTransform _rectTransform;
        [SerializeField]
        private Vector2 _initialScale;
        [SerializeField]
        private Vector2 _initialRect;
        [SerializeField]
        private Vector2 _initialLocalPosition;

        [Header("SCALING")]
        [SerializeField]
        private bool _scale;
        [SerializeField]
        private bool _scaleX;
        [SerializeField]
        private bool _scaleY;


        [Tooltip("Can only by used together with Scale")]
        [SerializeField]
        private bool _resizeScaledRect;
        [SerializeField]
        private bool _resizeScaledRectX;
        [SerializeField]
        private bool _resizeScaledRectY;
        [Header("RECT RESIZE")]
        [Tooltip("Can only by used when Scale is disabled")]
        [SerializeField]
        private bool _resizeNonScaledRect;
        [SerializeField]
        private bool _resizeNonScaledRectX;
        [SerializeField]
        private bool _resizeNonScaledRectY;

        [Header("MOVE")]
        [SerializeField]
        private bool _reposition;
        [SerializeField]
        private bool _repositionX;
        [SerializeField]
        private bool _repositionY;

        [Header("PRESETS")]
        [SerializeField]
        private RatioPreset[] _settings;

        [Header("INITIAL VALUES")]
        [Tooltip("Use it to reset initial values")]
        [SerializeField]
        private bool _readInitailValues = true;

        private void ReadInitialData()
        {
            if (!_readInitailValues)
                return;

            _rectTransform = GetComponent<RectTransform>();
            _initialScale = transform.localScale;
            _initialRect = _rectTransform.sizeDelta;
            _initialLocalPosition = _rectTransform.localPosition;

            _readInitailValues = false;
        }

        private void OnEnable()
        {
            // The initial data is read before any preset is applied, so it records the untouched
            // transform.
            ReadInitialData();
            UpdateForCurrentRatio();
        }

        private void Start()
        {
            UpdateForCurrentRatio();
        }

        private void UpdateForCurrentRatio()
        {
            RatioPreset a, b;
            float lerpValue;
            // When no presets match, the transform is left exactly as it is.
            if (!ScreenRatioSetting.GetForCurrentRatio(_settings, out a, out b, out lerpValue))
            {
                return;
            }

            if (_scale)
            {
                // For example, a.ScaleValue 1, b.ScaleValue 0.8 and lerpValue 0.5 give 0.9.
                float scaleValue = Mathf.Lerp(a.ScaleValue, b.ScaleValue, lerpValue);
                // A zero scale would collapse the object and make the division below divide by
                // zero, so the initial x scale is used instead.
                if (GMath.AlmostEquals(scaleValue, 0f, float.Epsilon))
                {
                    scaleValue = _initialScale.x;
                }

                // Z scale is always set to 1.
                transform.localScale = new Vector3(
                    _scaleX ? scaleValue : _initialScale.x,
                    _scaleY ? scaleValue : _initialScale.y,
                    1);

                if (_resizeScaledRect)
                {
                    // Dividing by the scale keeps the on-screen size: an initial width of 200 at
                    // scale 0.8 becomes sizeDelta 250, and 250 × 0.8 is 200 again.
                    _rectTransform.sizeDelta = new Vector2(
                        _initialRect.x / (_resizeScaledRectX ? scaleValue : 1),
                        _initialRect.y / (_resizeScaledRectY ? scaleValue : 1));
                }
            }

            // Nothing here checks _scale, so if both options are on, this overwrites the sizeDelta
            // set by the scaled-rect resize above.
            if (_resizeNonScaledRect)
            {
                float sizeXDeltaValue = Mathf.Lerp(a.RectSizeDelta.x, b.RectSizeDelta.x, lerpValue);
                float sizeYDeltaValue = Mathf.Lerp(a.RectSizeDelta.y, b.RectSizeDelta.y, lerpValue);

                _rectTransform.sizeDelta = new Vector2(
                    _resizeNonScaledRectX ? sizeXDeltaValue : _initialRect.x,
                    _resizeNonScaledRectY ? sizeYDeltaValue : _initialRect.y);
            }

            if (_reposition)
            {
                float X = Mathf.Lerp(a.Destination.x, b.Destination.x, lerpValue);
                float Y = Mathf.Lerp(a.Destination.y, b.Destination.y, lerpValue);

                // Assigning a Vector2 sets the local z position to 0.
                _rectTransform.localPosition = new Vector2(
                _repositionX ? X : _initialLocalPosition.x,
                _repositionY ? Y : _initialLocalPosition.y);
            }
        }
    }
}
