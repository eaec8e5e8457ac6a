/*
 * Extends ScrollRect with three features: a pull gesture detected each frame, a direct
 * normalized-position setter, and drag routing to parent scrolls. Update measures how far the
 * content is pulled and raises OnPullStart when it crosses _pullToUpdateOffset, then OnPullEnd
 * when it falls back, tracking this in _pullInProgress, which OnEnable resets. OnBeginDrag sets
 * _routeToParent for the whole drag. OnDrag and OnEndDrag then either forward to the parents or
 * run the base behavior, and OnEndDrag clears the flag.
 */
using Questland;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectEx : ScrollRect
{
    [SerializeField] private ScrollRectEx _parentScroll;
    [SerializeField] private ScrollRectSnap _parentSnap;
    [SerializeField] private ScrollRect _parentWithNormalScroll;
    [SerializeField] private int _pullToUpdateOffset = 100;
    [SerializeField] private bool _disablePullUpdate;
    [SerializeField] private bool _useOptimizedPositionSetter = true;
    private bool _routeToParent = false;
    private bool _pullInProgress;

    public event System.Action OnPullStart, OnPullEnd;

    protected override void OnEnable()
    {
        _pullInProgress = false;
        base.OnEnable();
    }

    private void Update()
    {
        if (content == null || _disablePullUpdate)
        {
            return;
        }

        var contentHeight = content.rect.height;
        var viewportHeight = viewport.rect.height;

        // With pivot.y 0.5 and a content height of 1000, this is the anchored y plus 500.
        var contentBottomPos = content.anchoredPosition.y + (1f - content.pivot.y) * contentHeight;
        var pullHeight = viewport.rect.height - contentBottomPos;

        // When the content is shorter than the viewport, the gap is subtracted: a 600 content in
        // an 800 viewport lowers pullHeight by 200.
        if (contentHeight < viewportHeight)
        {
            pullHeight -= viewportHeight - contentHeight;
        }

        // The flag clears even while GestureRecognizer reports a touch, and in that case OnPullEnd
        // is not raised for this pull.
        if (pullHeight < _pullToUpdateOffset && _pullInProgress)
        {
            _pullInProgress = false;

            if (OnPullEnd != null && !GestureRecognizer.IsAnyTouch())
            {
                OnPullEnd();
            }
        }

        if (_pullInProgress)
        {
            return;
        }

        // OnPullStart fires once per pull, and only when pullHeight reaches _pullToUpdateOffset
        // while no pull is in progress.
        if (pullHeight < _pullToUpdateOffset)
        {
            return;
        }

        _pullInProgress = true;

        if (OnPullStart != null)
        {
            OnPullStart();
        }
    }

    public void SetNormalizedPositionFast(Vector2 value)
    {
        // The optimized path is used only when it is enabled and QLTutorialManager reports no
        // active tutorial. Axis 0 is x and axis 1 is y.
        if (_useOptimizedPositionSetter
            && !QLTutorialManager.Instance.IsAnyTutorialActive())
        {
            SetNormalizedPositionOptimized(value.x, 0);
            SetNormalizedPositionOptimized(value.y, 1);
        }
        else
        {
            SetNormalizedPosition(value.x, 0);
            SetNormalizedPosition(value.y, 1);
        }
    }

    /// <summary>
    /// Reflection handle to ScrollRect's private m_ViewBounds field, looked up once and shared by
    /// all instances.
    /// </summary>
    private static System.Reflection.FieldInfo _viewBoundsField;

    private Bounds GetViewBounds()
    {
        if (_viewBoundsField == null)
        {
            _viewBoundsField = typeof(ScrollRect).GetField("m_ViewBounds", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        }

        return (UnityEngine.Bounds)_viewBoundsField.GetValue(this);
    }

    /// <summary>
    /// Offset from the content's anchored position to its local position, captured on the first
    /// optimized set and reused to turn the computed local position back into an anchored one.
    /// </summary>
    private Vector3? _localAnchorDelta;

    private void SetNormalizedPositionOptimized(float value, int axis)
    {
        if (!this.IsActive())
            return;

        UpdateBounds();

        if (_localAnchorDelta == null)
        {
            _localAnchorDelta = content.localPosition - new Vector3(content.anchoredPosition.x, content.anchoredPosition.y, 0);
        }

        Bounds viewBounds = GetViewBounds();

        // With content 1000 and view 800 on this axis, aligned minimums and local position 0,
        // value 1 gives a position of -200 and value 0 gives 0.
        float delta = m_ContentBounds.size[axis] - viewBounds.size[axis];
        var contentOrigin = viewBounds.min[axis] - m_ContentBounds.min[axis];

        float newAnchoredPos = contentOrigin + content.localPosition[axis] - value * delta;

        Vector3 localPosition = content.localPosition;

        // Moves of 0.01 or less are skipped, which avoids a write and the second bounds update.
        if (Mathf.Abs(localPosition[axis] - newAnchoredPos) <= 0.01f)
            return;

        localPosition[axis] = newAnchoredPos;

        SetContentAnchoredPosition(localPosition - _localAnchorDelta.Value);

        UpdateBounds();
    }

    /// <summary>
    /// Passes each non-null parent to the action, cast to the handler type, in this order:
    /// _parentScroll, _parentWithNormalScroll, _parentSnap.
    /// </summary>
    private void DoForParents<T>(System.Action<T> action) where T : IEventSystemHandler
    {
        if (_parentScroll != null)
        {
            action((T)(object)_parentScroll);
        }

        if (_parentWithNormalScroll != null)
        {
            action((T)(object)_parentWithNormalScroll);
        }

        if (_parentSnap != null)
        {
            action((T)(object)_parentSnap);
        }
    }

    public override void OnDrag(PointerEventData eventData)
    {
        if (_routeToParent)
        {
            DoForParents<IDragHandler>((parent) =>
            {
                parent.OnDrag(eventData);
            });
        }
        else
            base.OnDrag(eventData);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // A drag is routed up when its first delta runs mostly along an axis this scroll cannot
        // move. For example, delta (5, 2) with horizontal off is routed. Equal components are
        // never routed.
        if (!horizontal && System.Math.Abs(eventData.delta.x) > System.Math.Abs(eventData.delta.y))
            _routeToParent = true;
        else if (!vertical && System.Math.Abs(eventData.delta.x) < System.Math.Abs(eventData.delta.y))
            _routeToParent = true;
        else
            _routeToParent = false;

        if (_routeToParent)
        {
            DoForParents<IBeginDragHandler>((parent) =>
            {
                parent.OnBeginDrag(eventData);
            });
        }
        else
            base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (_routeToParent)
        {
            DoForParents<IEndDragHandler>((parent) =>
            {
                parent.OnEndDrag(eventData);
            });
        }
        else
            base.OnEndDrag(eventData);

        // Cleared so the next drag chooses its routing again.
        _routeToParent = false;
    }

    public void SetParentScroll(ScrollRectEx scroll)
    {
        _parentScroll = scroll;
    }

    public void SetParentSnap(ScrollRectSnap snap)
    {
        _parentSnap = snap;
    }

    public ScrollRectEx GetParentScroll()
    {
        return _parentScroll;
    }
}
