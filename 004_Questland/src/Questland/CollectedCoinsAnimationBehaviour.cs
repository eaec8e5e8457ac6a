/*
 * Plays a burst of coins flying from a given transform to a target icon when a coins-collected
 * event arrives. Every child of this object is a coin. Each coin is shown, placed at the source
 * and tweened on x and y separately, first briefly toward a random offset and then to the target.
 * On arrival the coin is hidden and reset, and the target icon pulses. The start transform lives
 * in a field shared by the whole burst, and the pulse tween is kept so it can be replaced, or
 * removed on disable.
 */
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class CollectedCoinsAnimationBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private Transform _target;

        private Transform _startPosition;
        private TweenBase _targetAnimation;

        protected override void Awake()
        {
            ListenToEvents(new[] { GameEventType.CoinsCollected });

            base.Awake();
        }

        protected override void OnDisable()
        {
            // Without the GameMaster instance the method returns before base.OnDisable and leaves
            // the pulse tween alone.
            if (!GameMaster.IsInstanceCreated())
            {
                return;
            }

            if (enabled)
            {
                TweensManager.RemoveAnimation(_targetAnimation);
                _targetAnimation = null;
            }

            base.OnDisable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            base.OnGameEvent(gameEvent);
            if (gameEvent.Type == GameEventType.CoinsCollected)
            {
                // The event parameter is expected to be the Transform the coins fly from; a
                // parameter of another type makes this cast throw.
                Transform t = (Transform)gameEvent.Parameter;
                if (t == null)
                {
                    Log.Message(MessageType.Error, "Event was raised without parameter or parameter is null");
                    return;
                }
                AnimateCoins(t);
            }
        }
        public void AnimateCoins(Transform from)
        {
            // Stored before the loop because GenerateCoinAnimation and the tween helpers read this
            // field rather than taking the start point as an argument.
            _startPosition = from;
            for (int i = 0, length = transform.childCount; i < length; i++)
            {
                GenerateCoinAnimation(transform.GetChild(i));
            }
        }

        private void GenerateCoinAnimation(Transform t)
        {
            if (t == null)
            {
                Log.Message(MessageType.Error, "Given transform is nulled.");
                return;
            }
            t.gameObject.SetActive(true);
            // From here on, transform names the coin, not this component's own transform.
            Transform transform = t;
            transform.position = _startPosition.position;
            // Example: a time of 0.5 seconds gives a 0.1 second burst to the random offset,
            // followed by 0.4 seconds of travel to the target.
            float time = UnityEngine.Random.Range(0.2f, 0.7f);
            // With integer arguments Unity's Random.Range returns an integer from -100 to 99, so
            // the offsets are whole units.
            float xto = UnityEngine.Random.Range(-100, 100);
            float yto = UnityEngine.Random.Range(-100, 100);
            // Only the y tween carries the end callback, so each coin finishes once rather than
            // once per axis.
            AnimateX(transform, xto, time, null);
            AnimateY(transform, yto, time, () => OnEnd(transform));
        }

        private void OnEnd(Transform t)
        {
            // Resetting the local position to zero and hiding the coin readies it for the next
            // burst.
            t.transform.localPosition = Vector3.zero;
            t.gameObject.SetActive(false);
            // This runs once per coin, so each arrival restarts the pulse.
            AnimateGoldIcon();
        }

        private void AnimateX(Transform t, float to, float time, System.Action onEndAnimation)
        {
            if (_startPosition == null)
            {
                Log.Message(MessageType.Error, "Transform from which coins ha ve to fly is not set.");
                return;
            }
           // The first leg covers a fifth of the time toward the random offset. Its finish starts
           // the second leg from wherever the coin then is, going to the target's local x over the
           // remaining four fifths.
           new TweenPositionProperty(t, TweenPositionProperty.TransformProperty.x, t.localPosition.x, to)
            {
                Time = time / 5,
                OnFinish = () =>
                {
                    new TweenPositionProperty(t, TweenPositionProperty.TransformProperty.x, t.localPosition.x, _target.transform.localPosition.x)
                    {
                        Time = time - time / 5,
                        OnFinish = onEndAnimation
                    }.Play();
                }
            }.Play();
        }

        private void AnimateY(Transform t, float to, float time, System.Action onEndAnimation)
        {
            if (_startPosition == null)
            {
                Log.Message(MessageType.Error, "Transform from which coins ha ve to fly is not set.");
                return;
            }
            new TweenPositionProperty(t, TweenPositionProperty.TransformProperty.y, t.localPosition.y, to)
            {
                Time = time / 5,
                OnFinish = () =>
                {
                    new TweenPositionProperty(t, TweenPositionProperty.TransformProperty.y, t.localPosition.y, _target.transform.localPosition.y)
                    {
                        Time = time - time / 5,
                        OnFinish = onEndAnimation
                    }.Play();
                }
            }.Play();
        }



        private void AnimateGoldIcon()
        {
            if (_target == null)
                Log.Message(MessageType.Error, "Animated gold doesnt have target");

            // Removing the running pulse first keeps a single scale tween on the target when coins
            // land close together.
            if (_targetAnimation != null)
                TweensManager.RemoveAnimation(_targetAnimation);

            // Scales from one to 1.8 on x and y over 0.1 seconds with Reversed set. The
            // two-argument Vector3 constructor leaves z at zero.
            _targetAnimation = new TweenScale(_target, Vector3.one, new Vector3(1.8f, 1.8f))
            {
                Time = 0.1f,
                Reversed = true
            };
            _targetAnimation.Play();
        }

    }
}
