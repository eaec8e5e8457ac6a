/*
 * Moves a RectTransform's anchoredPosition along a straight line between two fixed points, driven
 * by the eased progress from TweenBase.
 */
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;

namespace Tornelia.Stone
{
    public class TweenAnchoredPosition : TweenBase
    {
        private readonly Vector2 _startPosition;
        private readonly Vector2 _endPosition;
        
        public TweenAnchoredPosition(RectTransform target, Vector2 startPosition, Vector2 endPosition) : base(target)
        {
            _startPosition = startPosition;
            _endPosition   = endPosition;
        }
        
        protected override void SetValue(float value)
        {
            var rectTransform = (RectTransform) Target;
            if (rectTransform == null && rectTransform.Destroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
            
            // base(target) keeps StartValue 0 and EndValue 1, so value is the eased progress: from
            // (0,0) to (100,50), 0.5 gives (50,25). Nothing clamps, so overshooting easings pass
            // the end point.
            rectTransform.anchoredPosition = _startPosition + (_endPosition - _startPosition) * value;
        }
    }
}
