using JetBrains.Annotations;
using Questland;
using UnityEngine;

namespace Tornelia.Stone
{
    /// <summary>
    /// Tweens built by chaining simpler tweens one after another.
    /// </summary>
    public static class ComposedTweens
    {
        /// <summary>
        /// Schakien animation, slightly randomized
        /// </summary>
        /// <param name="transform">Panel to be schaken</param>
        /// <param name="finalPosition">Final position of a transform</param>
        /// <param name="steps">Number of steps inside the shake including the final position</param>
        /// <param name="time">Time of the animation, each step is equal to time/steps</param>
        /// <param name="offset">Shake offset, random position within 0-offset</param>
        /// <param name="minOffset">Shake offset, random position within offset-minOffset</param>
        /// <param name="dontGoDown">Player is in new dungeons (atm zoom is bigger and we don't wanna see parts of a wall)</param>
        [PublicAPI]
        public static void Shake(Transform transform, Vector3 finalPosition, int steps, float time, Vector2 offset, Vector2 minOffset, bool dontGoDown = false)
        {
            // Zero steps becomes one so that stepTime is never a division by zero; a single step
            // just moves to finalPosition.
            if (steps == 0) steps = 1;
            
            // Example: time 0.5 and steps 5 give 0.1 s per step.
            var stepTime = time / steps;
            var startPosition = finalPosition;
            var currentPosition = startPosition;

            TweenBase previous = null;
            for (var i = 0; i < steps; i++)
            {
                var sideRandom = Timer.RandomInt(0, 2) == 0 ? 1 : -1;
                // With dontGoDown the vertical sign is always positive, so shakes never go below
                // the final position.
                var upDownRandom = dontGoDown ? 1 : Timer.RandomInt(0, 2) == 0 ? 1 : -1;
                
                var shakePosition = new Vector3(Random.Range(offset.x, minOffset.x) * sideRandom, Random.Range(offset.y, minOffset.y) * upDownRandom, 0);
                
                // The last step always returns exactly to the final position, so the shake ends
                // where it should.
                if (i + 1 == steps)
                {
                    shakePosition = startPosition;
                }
                else
                {
                    shakePosition += startPosition;
                }

                var animation = new TweenPosition(transform, currentPosition, shakePosition) {Time = stepTime};
                
                // Each step starts from the previous step's OnFinish, so only the first tween
                // plays at once and the rest run in sequence.
                if (previous != null)
                    previous.OnFinish = () => animation.Play();
                else
                    animation.Play();
                
                previous = animation;
                currentPosition = shakePosition;
            }
        }
    }
}
