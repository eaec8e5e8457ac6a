/*
 * Fades a UI Graphic between two fixed colors: TweenBase supplies the eased progress each frame
 * and SetValue blends the colors with it.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class TweenGraphicColor : TweenBase
    {
        private readonly Color _startColor;
        private readonly Color _endColor;
        
        public TweenGraphicColor(Graphic target, Color startColor, Color endColor)
            : base(target)
        {
            _startColor = startColor;
            _endColor   = endColor;
        }

        protected override void SetValue(float value)
        {
            var graphic = (Graphic) Target;
            
            // A null or destroyed graphic makes SetValue call TweensManager.RemoveAnimation and
            // write nothing.
            if (graphic == null || graphic.IsDestroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
            
            // base(target) leaves StartValue 0 and EndValue 1, so value is the eased progress
            // itself. Color.Lerp clamps its factor, so back or elastic overshoot holds at the end
            // colors.
            graphic.color = Color.Lerp(_startColor, _endColor, value);
        }
    }
}
