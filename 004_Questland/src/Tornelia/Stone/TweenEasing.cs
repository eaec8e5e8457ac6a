/*
 * Maps a normalized time in 0 to 1 to an eased progress value for tweens. Instances come from
 * CreateSimple or CreateFromCurve and store the chosen EasingType, a TimeRate parameter and an
 * optional AnimationCurve. EasedValue switches on the type and calls one stateless static formula.
 * The Back and Elastic formulas swing outside 0 to 1 between the ends.
 */
using System;
using Questland;
using UnityEngine;

namespace Tornelia.Stone
{
    public enum EasingType
    {
        /// <summary>
        /// Simple has no case in EasedValue, so it falls to the default branch, which logs a
        /// warning and returns 1, making the tween jump straight to its end value.
        /// </summary>
        Simple,
        Linear,

        AnimationCurve,
        
        // ease in-out easing
        EaseIn,
        EaseOut,
        EaseInOut,

        // specific speed-based easing
        ElasticIn,
        ElasticOut,
        ElasticInOut,

        BounceIn,
        BounceOut,
        BounceInOut,

        BackIn,
        BackOut,
        BackInOut,

        SineIn,
        SineOut,
        SineInOut,

        ExponentialIn,
        ExponentialOut,
        ExponentialInOut
    };
    
    /// <summary>
    /// Holds the animation easing (Animation curve representation) object. To crate object into of the create methods.
    /// </summary>
    public class TweenEasing
    {
        /// <summary>
        /// A full turn, 2π, which turns the elastic period into a sine argument.
        /// </summary>
        private const float M_PI_X_2 = (float)Math.PI * 2.0f;
        /// <summary>
        /// This is pi/2, used by the sine easings.
        /// </summary>
        private static readonly float M_PI_2 = Mathf.PI / 2.0f;

        public EasingType Method;

        /// <summary>
        /// Its meaning depends on Method: the power for EaseIn, EaseOut and EaseInOut, the
        /// oscillation period for the Elastic types, and the exponent scale for the Exponential
        /// types; the remaining types ignore it.
        /// </summary>
        public float              TimeRate;
        public AnimationCurve Curve;

        /// <summary>
        /// Protected, so instances come only from the factory methods or subclasses.
        /// </summary>
        protected TweenEasing(){}

        public static TweenEasing CreateSimple(EasingType method, float timeRate = 1.0f)
        {
            return new TweenEasing {Method = method, TimeRate = timeRate, Curve = null};
        }

        public static TweenEasing CreateFromCurve(AnimationCurve curve)
        {
            return new TweenEasing {Method = EasingType.AnimationCurve, TimeRate = 1.0f, Curve = curve};
        }

        /// <summary>
        /// Retrieving the value on the curve (or easing method) 
        /// </summary>
        /// <param name="timeNormalized"></param>
        /// <returns>Return the value on the curve (or easing method) in the range <0,1></returns>
        public float EasedValue(float timeNormalized)
        {
            switch (Method)
            {
                case EasingType.Linear:
                    return EaseLinear(timeNormalized);
                case EasingType.EaseIn:
                    return EaseIn(timeNormalized, TimeRate);
                case EasingType.EaseOut:
                    return EaseOut(timeNormalized, TimeRate);
                case EasingType.EaseInOut:
                    return EaseInOut(timeNormalized, TimeRate);
                case EasingType.ElasticIn:
                    return EaseElasticIn(timeNormalized, TimeRate);
                case EasingType.ElasticOut:
                    return EaseElasticOut(timeNormalized, TimeRate);
                case EasingType.ElasticInOut:
                    return EaseElasticInOut(timeNormalized, TimeRate);
                case EasingType.BounceIn:
                    return EaseBounceIn(timeNormalized);
                case EasingType.BounceOut:
                    return EaseBounceOut(timeNormalized);
                case EasingType.BounceInOut:
                    return EaseBounceInOut(timeNormalized);
                case EasingType.BackIn:
                    return EaseBackIn(timeNormalized);
                case EasingType.BackOut:
                    return EaseBackOut(timeNormalized);
                case EasingType.BackInOut:
                    return EaseBackInOut(timeNormalized);
                case EasingType.SineIn:
                    return EaseSineIn(timeNormalized);
                case EasingType.SineOut:
                    return EaseSineOut(timeNormalized);
                case EasingType.SineInOut:
                    return EaseSineInOut(timeNormalized);
                case EasingType.ExponentialIn:
                    return EaseExponentialIn(timeNormalized, TimeRate);
                case EasingType.ExponentialOut:
                    return EaseExponentialOut(timeNormalized, TimeRate);
                case EasingType.ExponentialInOut:
                    return EaseExponentialInOut(timeNormalized, TimeRate);
                case EasingType.AnimationCurve:
                    return EaseAnimationCurve(timeNormalized, Curve);
                default:
                    Log.Message(MessageType.Warning, "missing animation ease time function: " + Method);
                    return 1.0f;
            }
        }

        private static float EaseAnimationCurve(float t, AnimationCurve curve)
        {
            // A missing curve falls back to linear.
            return curve == null ? t : curve.Evaluate(t);
        }
        
        private static float EaseLinear(float t)
        {
            return t;
        }

        private static float EaseIn(float t, float rate)
        {
            // Example: rate 2 at t 0.5 gives 0.25; rate 1 is linear.
            return Mathf.Pow(t, rate);
        }

        private static float EaseOut(float t, float rate)
        {
            // Uses the reciprocal power: rate 2 at t 0.25 gives 0.5. A rate near zero returns 1
            // rather than dividing by zero.
            return Math.Abs(rate) < float.Epsilon ? 1.0f : Mathf.Pow(t, 1.0f / rate);
        }

        private static float EaseInOut(float t, float rate)
        {
            // Time is doubled so each half uses the power curve scaled by one half: rate 2 gives
            // 0.125 at t 0.25 and 0.875 at t 0.75, and both halves meet at 0.5.
            t *= 2.0f;
            return t < 1.0f ? 0.5f * Mathf.Pow(t, rate) : 1.0f - 0.5f * Mathf.Pow(2.0f - t, rate);
        }

        private static float EaseElasticIn(float t, float rate)
        {
            // The ends are returned unchanged so the curve is pinned to 0 and 1, which the formula
            // only approaches.
            if (t <= 0f || t >= 1f)
            {
                return t;
            }

            // Shifting by a quarter period makes the sine argument -π/2 at the shifted end, so the
            // expression approaches 1 as t approaches 1.
            float newT = rate / 4.0f;
            t--;
            return -Mathf.Pow(2.0f, 10.0f * t) * Mathf.Sin((t - newT) * M_PI_X_2 / rate);
        }

        private static float EaseElasticOut(float t, float rate)
        {
            if (t <= 0f || t >= 1f)
            {
                return t;
            }

            float newT = rate / 4.0f;
            // Near t 0 the sine argument is -π/2, so the result starts near 0; 2^(-10t) then damps
            // the swings around 1.
            return Mathf.Pow(2.0f, -10.0f * t) * Mathf.Sin((t - newT) * M_PI_X_2 / rate) + 1.0f;
        }

        private static float EaseElasticInOut(float t, float rate)
        {
            if (t <= 0f || t >= 1f)
            {
                return t;
            }

            t *= 2.0f;
            // A zero rate is replaced by a fixed fallback so the division by rate stays finite;
            // each half is scaled by one half around 0.5.
            if (Math.Abs(rate) < float.Epsilon) rate = 0.45000002f;
            float newT = rate / 4.0f;
            t--;
            if (t < 0.0f) return -0.5f * Mathf.Pow(2.0f, 10.0f * t) * Mathf.Sin((t - newT) * M_PI_X_2 / rate);
            return Mathf.Pow(2.0f, -10.0f * t) * Mathf.Sin((t - newT) * M_PI_X_2 / rate) * 0.5f + 1.0f;
        }

        private static float BounceTime(float t)
        {
            // Four parabolas share the factor 7.5625, which is 2.75 squared, so the first reaches
            // 1 at t = 1/2.75. Each later parabola is centred in its segment, at 1.5, 2.25 and
            // 2.625 over 2.75, and touches 1 at both segment edges, with low points of 0.75,
            // 0.9375 and 0.984375. At t 1 the last one gives 0.015625 plus 0.984375, which is 1.
            if (t < 1 / 2.75)
            {
                return 7.5625f * t * t;
            }

            if (t < 2 / 2.75)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }

            if (t < 2.5 / 2.75)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }

            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }

        private static float EaseBounceIn(float t)
        {
            float newT = t;

            if (t > 0f && t < 1f)
            {
                // Mirrors the bounce in time and value, so the bounces come at the start.
                newT = 1f - BounceTime(1f - t);
            }

            return newT;
        }

        private static float EaseBounceOut(float t)
        {
            float newT = t;

            if (t > 0f && t < 1f)
            {
                newT = BounceTime(t);
            }

            return newT;
        }

        private static float EaseBounceInOut(float t)
        {
            if (t <= 0f || t >= 1f)
            {
                return t;
            }

            // The first half is the mirrored bounce on doubled time and the second half is the
            // normal bounce, each scaled into its half of 0 to 1.
            if (t < 0.5f)
            {
                t *= 2f;
                return (1f - BounceTime(1f - t)) * 0.5f;
            }
            
            return BounceTime(t * 2f - 1f) * 0.5f + 0.5f;
        }

        private static float EaseBackIn(float t)
        {
            // The coefficients differ by one, so t 1 gives 1, while small t dips below zero: t 0.2
            // gives about -0.046.
            return t * t * (2.70158f * t - 1.70158f);
        }

        private static float EaseBackOut(float t)
        {
            t -= 1.0f;
            // Shifting t by one mirrors BackIn: t 0 gives 0 and t 1 gives 1, with an overshoot
            // above 1 in between.
            return t * t * (2.70158f * t + 1.70158f) + 1.0f;
        }

        private static float EaseBackInOut(float t)
        {
            t *= 2.0f;

            // Both halves use coefficients that differ by one, and they meet at 0.5 when the
            // doubled t is 1.
            if (t < 1.0)
                return t * t * (3.5949094f * t - 2.5949094f) / 2.0f;

            t -= 2.0f;
            return (t * t * (3.5949094f * t + 2.5949094f) / 2.0f + 1.0f);
        }

        private static float EaseSineIn(float t)
        {
            // Uses a quarter period, so t 0 returns 0 and t 1 returns 1.
            return -1f * Mathf.Cos(t * M_PI_2) + 1f;
        }

        private static float EaseSineOut(float t)
        {
            return Mathf.Sin(t * M_PI_2);
        }

        private static float EaseSineInOut(float t)
        {
            // Uses half a cosine period, so t 0.5 gives 0.5.
            return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
        }

        private static float EaseExponentialIn(float t, float rate)
        {
            // Zero and below return 0. Just above zero the value is 2 to the power of minus rate,
            // so the default rate of 1 jumps from 0 to about 0.5, while rate 10 starts near 0.001.
            return t <= 0 ? 0 : Mathf.Pow(2, rate * (t / 1.0f - 1));
        }

        private static float EaseExponentialOut(float t, float rate)
        {
            // t 0 gives 0, and values at or past 1 return exactly 1; the rate sets how quickly the
            // curve closes in on 1.
            return t >= 1 ? 1 : (-Mathf.Pow(2, -rate * t / 1.0f) + 1);
        }

        private static float EaseExponentialInOut(float t, float rate)
        {
            // Ends that match within float epsilon are returned unchanged. Otherwise the doubled
            // time splits into an exponential rise and its mirrored approach to 1, each scaled by
            // one half.
            if (!(Math.Abs(t - 1.0f) > float.Epsilon) || !(Math.Abs(t) > float.Epsilon))
            {
                return t;
            }

            t *= 2.0f;
            if(t < 1f)
            {
                t = 0.5f * Mathf.Pow (2, rate * (t - 1));
            } else {
                t = 0.5f * (-Mathf.Pow (2, -rate * (t - 1)) + 2);
            }
            
            return t;
        }
    }
}
