/*
 * Holds tunable timings read by IntroComicsBehaviour: page fade durations, the gap between fades,
 * the tap cooldown and the extra wait before looping.
 */
using UnityEngine;

namespace Questland
{
    [CreateAssetMenu(menuName = "Scriptable Object/IntroComicsSettings")]
    public class IntroComicsSettings : ScriptableObject
    {
        public float AnimFadeOutDuration = 1.0f;
        public float AnimFadeInDuration = 1.0f;
        public float FadeOutFadeInDelay = 0f;
        public float NextPageTapDelay = 1f;
        public float LastPageDelay = 1f;
        public float TapInfoDelay = 10f;
    }
}
