/*
 * Tweens a CanvasGroup's alpha from the start value to the end value; when the group is null or
 * reported destroyed, SetValue calls TweensManager.RemoveAnimation and writes nothing.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Tornelia.Stone
{
    public class TweenCanvasGroupAlpha : TweenBase
    {
        public TweenCanvasGroupAlpha(CanvasGroup target, float startAlpha, float endAlpha) : base(target, startAlpha, endAlpha)
        {	
        }

        protected override void SetValue(float value)
        {
            var canvasGroup = (CanvasGroup) Target;
				
            if (canvasGroup == null || canvasGroup.Destroyed())
            {
                TweensManager.RemoveAnimation(this);
            }
				
            else
            {
                canvasGroup.alpha = value;
            }
        }
    }
}
