/*
 * Animates subclasses over time. After an optional start delay, each Update advances a private
 * timer by the frame delta and passes Curve, evaluated at timer/Duration, to OnUpdate. PingPong
 * bounces the timer between 0 and Duration; otherwise Loop wraps it to zero and calls OnReverse.
 */
using UnityEngine;
using Tornelia.Stone;

[ExecuteInEditMode]
public class QLVisualTweenBase : MonoBehaviour
{
    public float Duration;
    public float Delay;
    public bool UseUnscaledTime;

    public AnimationCurve Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    public bool Loop = true;
    public bool PingPong = true;
    public bool PlayOnEnable = true;

    private float _timer;
    private float _delay;
    private float _delta;
    private bool _reversed;
    private bool _play;

    private void Awake()
    {
        _delay = Delay;
    }

    protected virtual void OnEnable()
    {
        _play = PlayOnEnable;

        if (PlayOnEnable)
        {
            Reset();
        }
    }

    public void Update()
    {
        // A zero Duration would divide by zero in the curve lookup, so the tween stays idle.
        if (!_play || Duration.AlmostEquals(0))
        {
            return;
        }

        // In the editor outside play mode, a fixed step of 0.016 s per Update is used.
        _delta = Application.isEditor && !Application.isPlaying ? 0.016f : UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

        // Once it runs out, the delay is not restored until Reset, so it precedes only the first
        // cycle and not each loop.
        _delay -= _delta;

        if (_delay > 0)
        {
            return;
        }

        if (_timer <= Duration)
        {
            OnUpdate(Curve.Evaluate(_timer / Duration));
        }

        if (PingPong)
        {
            // Without Loop the timer is never reversed. It runs past Duration, and OnUpdate stops
            // being called.
            if (Loop && _timer >= Duration && !_reversed)
            {
                _reversed = true;
            }
            else if (_timer <= 0 && _reversed)
            {
                _reversed = false;
            }

            _timer += _reversed ? -_delta : _delta;
        }
        else
        {
            if (Loop && _timer >= Duration)
            {
                _timer = 0;
                OnReverse();
            }

            _timer += _delta;
        }
    }

    public void Play()
    {
        _play = true;
    }

    public void Stop()
    {
        _play = false;
    }

    public void Reset()
    {
        _timer = 0;
        _delay = Delay;
    }

    protected virtual void OnUpdate(float t)
    {
    }

    /// <summary>
    /// Called when a looping cycle ends and the next one begins.
    /// </summary>
    protected virtual void OnReverse()
    {
    }
}
