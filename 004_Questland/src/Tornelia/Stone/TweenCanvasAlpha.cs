/*
 * Fades a whole canvas by tweening an alpha value and applying it through SetAlphaRecursive on the
 * canvas's Transform. The Transform, not the Canvas, is stored as Target, so the destroy guard and
 * the removal check both follow that Transform.
 */
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;

namespace Tornelia.Stone
{
    public class TweenCanvasAlpha : TweenBase
    {
        public TweenCanvasAlpha(Canvas target, float startAlpha, float endAlpha) : base(target.transform, startAlpha, endAlpha)
        {   
        }

        protected override void SetValue(float value)
        {
            var canvasTransform = (Transform)Target;
            
            if (canvasTransform == null || canvasTransform.Destroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
            
            canvasTransform.SetAlphaRecursive(value);
        }
    }
}
