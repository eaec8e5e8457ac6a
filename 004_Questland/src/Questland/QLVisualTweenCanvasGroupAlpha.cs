/*
 * Tweens a CanvasGroup's alpha from StartValue to EndValue. On each reverse it swaps the two
 * values, so the next play runs the other way. OnReverseAction then receives the alpha just
 * reached, for example 1 after a 0→1 fade.
 */
using System;
using UnityEngine;

namespace Questland
{
    public class QLVisualTweenCanvasGroupAlpha : QLVisualTweenBase
    {
        #region Public fields

        [Range(0f, 1f)] public float StartValue;
        [Range(0f, 1f)] public float EndValue;
        public Action<float> OnReverseAction;
        #endregion

        #region Private fields

        private CanvasGroup _component;
        private Color _tempColor;
        #endregion

        #region Methods

        private void Awake()
        {
            _component = GetComponent<CanvasGroup>();
        }
        
        protected override void OnUpdate(float t)
        {
            if (_component == null)
            {
                return;
            }
            
            _component.alpha = Mathf.Lerp(StartValue, EndValue, t);
        }

        protected override void OnReverse()
        {
            base.OnReverse();

            // Pins the alpha to the target in case the last tween update stopped short of it.
            _component.alpha = EndValue;
            
            var swap = StartValue;
            StartValue = EndValue;
            EndValue = swap;
            
            OnReverseAction?.Invoke(StartValue);
        }
        #endregion
    }
}
