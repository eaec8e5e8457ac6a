/*
 * A Unity UI button that tells a tap from a drag: OnPointerDown records where the press began, and
 * Execute, given a later pointer position, acts only if it lies within 5% of the screen width.
 * Acting means showing the named Qmark, if one is set, and invoking onClick when ActionEnabled.
 * OnPointerClick shows the Qmark too, and OnPointerExit cancels the pending press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Questland;

public class QLCityButton : Button
{
    public string QmarkName;

    private const float SCREEN_PCT = 5f / 100f;

    private float _moveMaxOffset;
    private bool _isClicked;
    private Vector2 _position;

    public bool ActionEnabled = true;

    protected override void Awake()
    {
        base.Awake();

        // The pixel threshold is computed once, e.g. a 1080-wide screen gives 54.
        _moveMaxOffset = Screen.width * SCREEN_PCT;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        _isClicked = true;
        _position = eventData.position;
        base.OnPointerDown(eventData);
    }

    public void Execute(Vector2 pointerPosition)
    {
        // Without a press still pending since OnPointerDown, Execute does nothing.
        if (!_isClicked) return;

        if ((_position - pointerPosition).magnitude < _moveMaxOffset)
        {
            if (!string.IsNullOrEmpty(QmarkName))
                GameMaster.World.Qmarks.Show(QmarkName);

            if (ActionEnabled && onClick != null)
            {
                onClick.Invoke();
            }
        }

        // Cleared even after a too-far move, so each press acts at most once through Execute.
        ResetButtonState();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!string.IsNullOrEmpty(QmarkName))
            GameMaster.World.Qmarks.Show(QmarkName);

        if (ActionEnabled)
        {
            base.OnPointerClick(eventData);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        ResetButtonState();
    }

    private void ResetButtonState()
    {
        _isClicked = false;
    }
}
