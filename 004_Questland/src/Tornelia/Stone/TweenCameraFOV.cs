/*
 * Tweens a Camera's fieldOfView from the start value to the end value; a null or destroyed camera
 * makes SetValue call TweensManager.RemoveAnimation instead of writing.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Tornelia.Stone
{
    public class TweenCameraFOV : TweenBase
    {
        public TweenCameraFOV(Camera target, float startValue, float endValue) : base(target, startValue, endValue)
        {
        }
        
        protected override void SetValue(float value)
        {
            var camera = (Camera)Target;
			
            if (camera == null || camera.Destroyed())
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
			
            camera.fieldOfView = value;
        }
    }
}
