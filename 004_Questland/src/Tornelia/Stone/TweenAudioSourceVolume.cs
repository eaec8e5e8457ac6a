/*
 * Tweens an AudioSource's volume from the start value to the end value, calling
 * TweensManager.RemoveAnimation once the source compares equal to null, as Unity does for
 * destroyed objects.
 */
using UnityEngine;

namespace Tornelia.Stone
{
    public class TweenAudioSourceVolume : TweenBase
    {
        public TweenAudioSourceVolume(AudioSource target, float startValue, float endValue) : base(target, startValue, endValue)
        {
        }

        protected override void SetValue(float value)
        {
            var audioSource = (AudioSource) Target;
            
            if (audioSource == null)
            {
                TweensManager.RemoveAnimation(this);
                return;
            }
            
            audioSource.volume = value;
        }
    }
}
