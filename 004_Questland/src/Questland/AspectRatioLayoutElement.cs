/*
 * Keeps this layout element at an aspect ratio that follows the screen's shape. Whenever the
 * screen's width-to-height ratio changes, Update maps it to a 0–1 position between the configured
 * min and max screen ratios. That position interpolates both the height of a separate target
 * RectTransform and this element's target ratio, and then the layout is marked dirty. Min and
 * preferred height both return the width divided by that ratio, while flexible height stays zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    [ExecuteInEditMode]
    public class AspectRatioLayoutElement: LayoutElement
    {
        [SerializeField] private RectTransform _overfitTarget ;
        [SerializeField] private float _overfitRatioMin;
        [SerializeField] private float _overfitValueMin;
        [SerializeField] private float _aspectRationMin;
        [SerializeField] private float _overfitRatioMax;
        [SerializeField] private float _overfitValueMax;
        [SerializeField] private float _aspectRationMax;

        private float _prevRatio = 0;
        private float _targetRatio = 1;

        private RectTransform _rect;
        private RectTransform rectTransform { get { return _rect ?? (_rect = GetComponent<RectTransform>()); } }

        public override float minHeight { get { return CalculateHeight(); } set { } }

        public override float preferredHeight { get { return CalculateHeight(); } set { } }

        public override float flexibleHeight { get { return 0; } set { } }

        public float CalculateHeight()
        {
            if (_targetRatio < 0.01f)
            {
                // The 0.01 floor keeps the division below from blowing up on a zero or tiny ratio.
                _targetRatio = 0.01f;
            }
                  
          // For example, a width of 300 and a target ratio of 1.5 give a height of 200.
          return rectTransform.sizeDelta.x / _targetRatio;
        }

        public void ResetAspectRatio()
        {
          _aspectRationMin = rectTransform.sizeDelta.x / rectTransform.sizeDelta.y;
        }

        public void Update()
        {
            float currentRatio = (float)Screen.width / (float)Screen.height;
            if (_prevRatio == 0 || !Mathf.Approximately(currentRatio, _prevRatio))
            {
                _prevRatio = currentRatio;
                float deltaRatioMax = _overfitRatioMax - _overfitRatioMin;
                // Example: screen ratios from 1.33 to 2.0 and a current ratio of 1.67 give a dip
                // of about 0.5, so both lerps land about halfway. Ratios outside the range clamp
                // to the ends.
                float dip = Mathf.Clamp01((currentRatio - _overfitRatioMin) / deltaRatioMax);
                float targetRatioY = Mathf.Lerp(_overfitValueMin, _overfitValueMax, dip);
                _targetRatio = Mathf.Lerp(_aspectRationMin, _aspectRationMax, dip);
                _overfitTarget.sizeDelta = new Vector2(_overfitTarget.sizeDelta.x, targetRatioY);
                SetDirty();
            }
        }
    }
}
