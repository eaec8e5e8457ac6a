/*
 * Drives a horizontal fill bar by resizing a foreground image to a fraction of the container's
 * width. The Value setter clamps to 0..1 and resizes immediately. SetValue either assigns Value
 * directly or starts an ease-out tween that writes Value on every tween step. While Animating is
 * true, Update copies ValueToAnimate into Value each frame so outside code can drive the bar. Init
 * reapplies the stored value on Awake, OnEnable, one frame after enable and Start, recomputing the
 * width from the container's rect each time.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Tween;
using UnityEngine;
using UnityEngine.UI;

public class QLProgressBar : MonoBehaviour
{
    [SerializeField]
    private Image _foreground;
    [SerializeField]
    private Image _background;
    [SerializeField]
    private RectTransform _progressBar;

    public bool Animating;
    public float ValueToAnimate;

    private TweenBase _progressAnimation;

    /// <summary>
    /// Starts at -1 so the first assignment of any value in 0..1 differs and resizes the bar; Init
    /// treats -1 like any value at or below 0.001 and draws an empty bar.
    /// </summary>
    private float _value = -1f;
    public float Value
    {
        get => _value;
        set
        {
            // Compares the stored clamped value with the raw incoming one, so setting 1.5 when 1
            // is stored still passes, clamps back to 1 and resizes again.
            if (GMath.AlmostEquals(_value, value, 0.001f))
                return;

            _value = Mathf.Clamp01(value);
            UpdateProgressBar();
        }
    }

    private void Awake()
    {
        Init();
    }

    private void OnEnable()
    {
        Init();
        // Runs Init once more a frame later; the this != null check relies on Unity's overload,
        // which reports a destroyed component as null.
        Questland.GameMaster.Jobs.AddJob(Questland.Job.CreateDelayedFrames(1, () =>
        {
            if(this != null)
            {
                Init();
            }
        }, this));
    }

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        if(_value <= 0.001f)
        {
            UpdateProgressBarInternal(0f);
        }
        else
        {
            UpdateProgressBarInternal(_value);
        }
    }

    private void UpdateProgressBarInternal(float value)
    {
        if (_foreground != null && _progressBar != null)
        {
            // Pivot at the left middle makes the width change grow from the left edge; e.g. a
            // container 200 wide and value 0.25 give a foreground 50 wide.
            _foreground.rectTransform.pivot = new Vector2(0, 0.5f);
            _foreground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _progressBar.rect.width * value);
        }
    }

    private void UpdateProgressBar()
    {
        UpdateProgressBarInternal(Value);
    }

    protected void Update()
    {
        if (Animating)
        {
            Value = ValueToAnimate;
        }
    }

    public void StopAnimation()
    {
        if (_progressAnimation != null)
        {
            _progressAnimation.Stop();
            // Unregistering and clearing the field makes a repeated StopAnimation call a no-op.
            TweensManager.RemoveAnimation(_progressAnimation);
            _progressAnimation = null;
        }
    }

    public void SetValue(float value, bool animate, float time = 0.2f)
    {
        if (animate)
        {
            AnimateToValue(value, time);
        }
        else
        {
            StopAnimation();
            Value = value;
        }
    }

    private void AnimateToValue(float value, float time = 0.2f)
    {
        // Stops any running tween first so only one tween writes Value, and the new one starts
        // from the bar's current Value.
        StopAnimation();
        _progressAnimation = new TweenFloatCallback(f =>
        {
            if (this == null && this.Destroyed())
                return;

            Value = f;
        },
        Value, value)
        {
            Time = time,
            Creator = this,
            Easing = TweenEasing.CreateSimple(EasingType.EaseOut),
            Loop = false
        };

        _progressAnimation.Play();
    }
}
