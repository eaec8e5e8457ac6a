/*
 * Drives the framework's tweens frame by frame inside an EngineScene, where each EngineLoop frame
 * advances 0.1 s, so elapsed time is the frame count divided by ten. Each test builds game
 * objects, starts tweens or groups, runs a set number of frames and then checks the transforms,
 * image values and callbacks. The assertions rely on an unset tween time lasting one second and on
 * the default easing being linear. This is what makes five frames land halfway.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameFramework.Tests
{
    /// <summary>
    /// Joins the collection that EngineScene.cs declares with parallelization disabled, because
    /// every test here changes the shared EngineLoop.FrameTime and relies on the one tweens
    /// manager.
    /// </summary>
    [Collection("Framework engine frames")]
    public class TweenTests
    {
        /// <summary>
        /// Float checks within a window (0.02 unless a test widens it), since frame-stepped tweens
        /// land near a value rather than exactly on it.
        /// </summary>
        private static void Near(float expected, float actual, float tolerance = 0.02f)
        {
            Assert.InRange(actual, expected - tolerance, expected + tolerance);
        }

        [Fact]
        public void TweensRunOverFramesWithTheirEasingToTheirEndValuesThenCallBack()
        {
            using (new EngineScene())
            {
                var go = new GameObject("panel");
                var image = go.AddComponent<Image>();
                image.color = Color.white;
                var counted = 0;
                var finished = 0;

                // Both the alpha and the color tween write the image's color; the checks read only
                // the color tween's values (red halfway to blue, then exactly blue with full
                // alpha).
                var tweens = new List<TweenBase>
                {
                    new TweenPosition(go.transform, Vector3.zero, new Vector3(10f, 0f, 0f)) { Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 2f) },
                    new TweenScale(go.transform, Vector3.one, new Vector3(3f, 3f, 3f)),
                    new TweenRotation(go.transform, Vector3.zero, new Vector3(0f, 0f, 90f)),
                    new TweenImageAlpha(image, 1f, 0f),
                    new TweenImageColor(image, Color.red, Color.blue),
                    new TweenImageFill(image, 0f, 1f),
                    new TweenIntCallback(value => counted = value, 0, 100) { OnFinish = () => finished++ },
                };
                foreach (var tween in tweens)
                    tween.Play();

                // Five 0.1 s frames make 0.5 s, half of the one-second default. With EaseIn at
                // power 2 the position is 0.5² × 10 = 2.5, while the linear tweens are at their
                // midpoints: scale 2, 45 degrees, red 0.5, fill 0.5, counter near 50.
                EngineLoop.Run(5);

                Near(2.5f, go.transform.localPosition.x, 0.05f);
                Near(2f, go.transform.localScale.y);
                Near(45f, go.transform.localEulerAngles.z, 0.5f);
                Near(0.5f, image.color.r);
                Near(0.5f, image.fillAmount);
                Assert.InRange(counted, 49, 51);
                Assert.Equal(0, finished);

                // Six more frames bring the total to 1.1 s, past the end, so every tween must sit
                // exactly on its end value and the callback must have run once.
                EngineLoop.Run(6);

                Assert.Equal(new Vector3(10f, 0f, 0f), go.transform.localPosition);
                Assert.Equal(new Vector3(3f, 3f, 3f), go.transform.localScale);
                Near(90f, go.transform.localEulerAngles.z, 0.001f);
                Assert.Equal(Color.blue, image.color);
                Assert.Equal(1f, image.fillAmount);
                Assert.Equal(100, counted);
                Assert.Equal(1, finished);
                Assert.All(tweens, t => Assert.False(t.IsPlaying()));
            }
        }

        [Fact]
        public void ConcurrentTweensFinishTogetherAndAShakeEndsWhereItShould()
        {
            using (new EngineScene())
            {
                var a = new GameObject("a");
                var b = new GameObject("b");
                var groupFinished = 0;
                // Tween a runs for 0.5 s; tween b waits 0.3 s and then runs for 0.5 s, so the
                // group can only finish at 0.8 s.
                var group = new TweenConcurrent(new List<TweenBase>
                {
                    new TweenPosition(a.transform, Vector3.zero, Vector3.one) { Time = 0.5f },
                    new TweenPosition(b.transform, Vector3.zero, Vector3.one) { Delay = 0.3f, Time = 0.5f },
                }) { OnFinish = () => groupFinished++ };
                group.Play();

                // At 0.6 s, a is done but b is only 0.3 / 0.5 = 60% of the way, so the group's
                // callback must not have fired yet.
                EngineLoop.Run(6);
                Assert.Equal(Vector3.one, a.transform.localPosition);
                Assert.True(b.transform.localPosition.x < 1f);
                Assert.Equal(0, groupFinished);

                // Ten frames in all make 1.0 s, beyond b's 0.8 s end, so b is at one and the group
                // reports once.
                EngineLoop.Run(4);
                Assert.Equal(Vector3.one, b.transform.localPosition);
                Assert.Equal(1, groupFinished);

                var shaken = new GameObject("shaken");
                var final = new Vector3(5f, 5f, 0f);
                shaken.transform.localPosition = final;
                ComposedTweens.Shake(shaken.transform, final, 3, 0.3f, new Vector2(2f, 2f), new Vector2(1f, 1f));
                var moved = false;
                // Over 12 frames (1.2 s) the shake has to move the object at some point and then
                // leave it exactly on the final position.
                for (var i = 0; i < 12; i++)
                {
                    EngineLoop.RunFrame();
                    moved |= shaken.transform.localPosition != final;
                }

                Assert.True(moved);
                Assert.Equal(final, shaken.transform.localPosition);
            }
        }

        // A paused group stays with the manager: resumed, it runs on to its end and calls back.
        [Fact]
        public void APausedConcurrentGroupResumesAndFinishes()
        {
            using (new EngineScene())
            {
                var go = new GameObject("grouped");
                var finished = 0;
                var group = new TweenConcurrent(new List<TweenBase>
                {
                    new TweenPosition(go.transform, Vector3.zero, Vector3.one) { Time = 0.5f },
                }) { OnFinish = () => finished++ };
                group.Play();
                // Two frames are 0.2 s of 0.5 s, so the object has moved partway before the pause.
                EngineLoop.Run(2);
                group.Pause();
                var at = go.transform.localPosition;
                EngineLoop.Run(10);
                Assert.Equal(at, go.transform.localPosition);

                group.Resume();
                // Ten frames give 1 s, more than the 0.3 s left, so the group ends and calls back
                // exactly once.
                EngineLoop.Run(10);

                Assert.Equal(Vector3.one, go.transform.localPosition);
                Assert.Equal(1, finished);
            }
        }

        [Fact]
        public void TheManagerStopsTheTweensOfAnOwnerAndOfADestroyedObject()
        {
            using (var scene = new EngineScene())
            {
                var owner = new object();
                var go = new GameObject("owned");
                var other = new GameObject("other");
                new TweenPosition(go.transform, Vector3.zero, Vector3.one) { Creator = owner }.Play();
                new TweenScale(go.transform, Vector3.one, Vector3.zero) { Creator = owner }.Play();
                var kept = new TweenPosition(other.transform, Vector3.zero, Vector3.one);
                kept.Play();
                var destroyedTarget = new GameObject("doomed");
                var doomed = new TweenPosition(destroyedTarget.transform, Vector3.zero, Vector3.one);
                doomed.Play();
                EngineLoop.Run(2);
                var late = new GameObject("late");
                // This tween starts after the others have run and is removed before any frame
                // advances it, so it must stay at zero.
                new TweenPosition(late.transform, Vector3.zero, Vector3.one) { Creator = owner }.Play();

                // The manager's class is internal, so its static RemoveAllAnimationsByCreator is
                // found and called by reflection, as EngineScene finds the class.
                var manager = typeof(TweenBase).Assembly.GetType("Tornelia.Stone.TweensManager");
                manager.GetMethod("RemoveAllAnimationsByCreator", BindingFlags.Public | BindingFlags.Static).Invoke(null, new[] { owner });
                // Object.Destroy takes effect at the end of a frame; the run below must then drop
                // the tween whose target is gone.
                UnityEngine.Object.Destroy(destroyedTarget);
                var stoppedAt = go.transform.localPosition;
                EngineLoop.Run(10);

                Assert.Equal(stoppedAt, go.transform.localPosition);
                Assert.Equal(Vector3.zero, late.transform.localPosition);
                // The tween with no creator keeps running and reaches its end by 1.2 s.
                Assert.Equal(Vector3.one, other.transform.localPosition);
                Assert.False(doomed.IsPlaying());
            }
        }

        [Fact]
        public void ATweenStoppedMidwayStaysWhereItWasAndDoesNotCallBack()
        {
            using (new EngineScene())
            {
                var go = new GameObject("stopped");
                var finished = false;
                var tween = new TweenPosition(go.transform, Vector3.zero, new Vector3(10f, 0f, 0f)) { OnFinish = () => finished = true };
                tween.Play();
                // Four frames of a linear one-second tween to x = 10 leave it at about 4.
                EngineLoop.Run(4);
                tween.Stop();
                var at = go.transform.localPosition;
                EngineLoop.Run(10);

                Near(4f, at.x, 0.05f);
                Assert.Equal(at, go.transform.localPosition);
                Assert.False(finished);
                Assert.False(tween.IsPlaying());
            }
        }

        [Theory]
        [InlineData(EasingType.Linear)]
        [InlineData(EasingType.EaseIn)]
        [InlineData(EasingType.EaseOut)]
        [InlineData(EasingType.EaseInOut)]
        [InlineData(EasingType.ElasticIn)]
        [InlineData(EasingType.ElasticOut)]
        [InlineData(EasingType.ElasticInOut)]
        [InlineData(EasingType.BounceIn)]
        [InlineData(EasingType.BounceOut)]
        [InlineData(EasingType.BounceInOut)]
        [InlineData(EasingType.BackIn)]
        [InlineData(EasingType.BackOut)]
        [InlineData(EasingType.BackInOut)]
        [InlineData(EasingType.SineIn)]
        [InlineData(EasingType.SineOut)]
        [InlineData(EasingType.SineInOut)]
        [InlineData(EasingType.ExponentialIn)]
        [InlineData(EasingType.ExponentialOut)]
        [InlineData(EasingType.ExponentialInOut)]
        public void EasingsStartAtZeroAndEndAtOne(EasingType type)
        {
            var easing = TweenEasing.CreateSimple(type, 2f);

            // Only the endpoints are checked, since elastic, bounce and back curves leave the 0 to
            // 1 range between them.
            Near(0f, easing.EasedValue(0f), 0.0001f);
            Near(1f, easing.EasedValue(1f), 0.0001f);
        }

        [Fact]
        public void ATweenEndsExactlyOnItsEndValueEvenWhenItsCurveDoesNot()
        {
            using (new EngineScene())
            {
                var go = new GameObject("curve");
                // A linear curve that tops out at 0.5, so easing alone would stop the tween
                // halfway.
                var easing = TweenEasing.CreateFromCurve(AnimationCurve.Linear(0f, 0f, 1f, 0.5f));
                new TweenPosition(go.transform, Vector3.zero, Vector3.one) { Easing = easing, Time = 0.5f }.Play();
                // Eight frames (0.8 s) run past the 0.5 s time, and the tween must snap to its end
                // value whatever the curve gives at 1.
                EngineLoop.Run(8);

                Assert.NotEqual(1f, easing.EasedValue(1f));
                Assert.Equal(Vector3.one, go.transform.localPosition);
            }
        }
    }
}
