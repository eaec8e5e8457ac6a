/*
 * Arranges the active RectTransform children of this object into a grid of rows, _columns items
 * per row, and can resize its own rect to fit them. When enabled, it finds its RectTransform,
 * rebuilds the child list from the hierarchy and lays the children out. Reposition drops destroyed
 * entries, computes one target position per active child and shifts all targets by the content
 * pivot. It then resizes the rect if requested and moves each child, either at once or by a
 * per-frame tween. _childs sets the layout order, while _activeChilds and _targets are parallel
 * lists rebuilt on every pass and read by index in SetPositions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Questland;
using Tornelia.Stone;
using UnityEngine;
using Tornelia.Stone.Extensions;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class QLGrid : MonoBehaviour
{
    [SerializeField]
    private bool _useSmoothTween;
    [SerializeField]
    private bool _autoContentSize;

    [Header("In Horizontal Loop Grid it is responsible for rows")]
    [SerializeField]
    protected int _columns;

    [SerializeField]
    protected float _padding;
    [SerializeField]
    protected float _marginX;
    [SerializeField]
    protected float _marginY;

    [SerializeField]
    protected ChildAlign _align;
    [SerializeField]
    private readonly float _smoothDuration = 0.5f;

    [SerializeField]
    private bool _dontChangeHeight;
    [SerializeField]
    private bool _dontChangeWidth;

    /// <summary>
    /// Registered children in layout order; inactive ones stay here but get no target.
    /// </summary>
    protected readonly List<RectTransform> _childs = new List<RectTransform>();
    protected readonly List<RectTransform> _activeChilds = new List<RectTransform>();
    protected readonly List<Vector3> _targets = new List<Vector3>();
    protected RectTransform _content;
    protected float _maxX;
    /// <summary>
    /// Lowest target y before the pivot offset, starting from 0, so it is never above 0; returned
    /// by GetGridBottomPosition.
    /// </summary>
    protected float _minY;
    protected Vector2 _totalSize;
    protected int _rows;

    public bool PrintDebug;

    protected virtual void OnEnable()
    {
        SetContent();
        RefreshChildList();
        Reposition();
    }

    public void AddChild(Transform obj)
    {
        if (obj == null)
        {
            return;
        }

        // Reparenting and the position and scale reset happen before the checks, so an object
        // without a RectTransform, or one already registered, is still moved under the grid.
        obj.SetParent(transform);
        obj.localPosition = Vector3.zero;
        obj.localScale = Vector3.one;
        var rect = obj.GetComponent<RectTransform>();

        if (rect == null)
        {
            Log.Message(MessageType.Error, "The object you are trying to add to grid does not contain RectTransform on it");
            return;
        }

        if (_childs.Contains(rect))
        {
            return;
        }

        _childs.Add(rect);
    }

    public void RemoveChild(Transform obj)
    {
        if (obj == null)
        {
            Log.Message(MessageType.Error, "The object you are trying to remove from grid is null");
            return;
        }

        var rect = obj.GetComponent<RectTransform>();

        if (rect == null)
        {
            Log.Message(MessageType.Error, "Can't get UIWidget from given object");
            return;
        }

        for (var i = 0; i < _childs.Count; i++)
        {
            if (_childs[i].Equals(rect))
            {
                _childs.Remove(rect);
            }
        }
    }

    public float GetContentHeight()
    {
        SetContent();

        return _content.rect.height;
    }

    public void RemoveAllChilds()
    {
        _childs.Clear();
    }

    public List<RectTransform> GetChildList()
    {
        // A copy, so callers can reorder or clear it without touching the grid's own list.
        return new List<RectTransform>(_childs);
    }

    public virtual void Reposition(bool refreshChilds = false)
    {
        // Unity's overloaded equality makes this == null true for a destroyed component, so a late
        // call does nothing.
        if (this == null || this.Destroyed())
        {
            return;
        }

        SetContent();
        RemoveOldChilds();

        // In the editor outside play mode the list is rebuilt from the hierarchy on every pass; at
        // runtime only when refreshChilds is passed.
        if ((Application.isEditor && !Application.isPlaying) || refreshChilds)
        {
            RefreshChildList();
        }

        _targets.Clear();
        _activeChilds.Clear();
        _maxX = 0.0f;
        _minY = 0.0f;
        _rows = 1;
        _totalSize = Vector2.zero;

        // Left starts at the rect's left edge; any other alignment starts at 0 and is centred
        // later in SetPositions. Top starts y at 0, otherwise at the rect's top edge.
        var x = _align != ChildAlign.Left ? 0 : _content.rect.xMin;
        var y = _align == ChildAlign.Top ? 0 : _content.rect.yMax;

        var childPos = new Vector3();
        var lastChildPos = new Vector3(x, y);

        x += _marginX;
        y += _marginY;

        for (var i = 0; i < _childs.Count; ++i)
        {
            var child = _childs[i];

            if (child == null)
            {
                continue;
            }

            if (!child || !child.gameObject.activeSelf)
            {
                continue;
            }

            _activeChilds.Add(child);

            if (_activeChilds.Count == 1)
            {
                // Offsets by the pivot so the child's corner sits at (x, y): a 100 by 50 child
                // with pivot 0.5 gets (x + 50, y - 25).
                childPos = new Vector3(x, y, 0) + new Vector3(child.rect.width * child.pivot.x, -child.rect.height * child.pivot.y, 0);
                _totalSize.x += child.rect.width + _padding;
                _totalSize.y += child.rect.height + _padding;
            }

            else if (IsDivisble(_activeChilds.Count - 1, _columns))
            {
                childPos.x = x + child.rect.width * child.pivot.x;
                // Goes below lastChildPos.y, the previous child's lower side, so the row step
                // follows the last child of the previous row rather than the tallest one.
                childPos.y = lastChildPos.y - child.rect.height * child.pivot.y - _padding;
                _rows++;
                _totalSize.y += child.rect.height + _padding;
            }
            else
            {
                // y is left unchanged, so the child stays on the row's line and sits padding past
                // the previous child.
                childPos.x = lastChildPos.x + child.rect.width * child.pivot.x + _padding;
                // Every child that does not start a row is added here, so with several rows this
                // is the sum over all rows.
                _totalSize.x += child.rect.width + _padding;
            }

            _maxX = Mathf.Max(_maxX, childPos.x);
            _minY = Mathf.Min(_minY, childPos.y);

            _targets.Add(childPos);
            // Adds the pivot offset a second time; with a centred pivot this gives the child's
            // right and bottom sides, which the next child builds on.
            lastChildPos = childPos + new Vector3(_childs[i].rect.width * _childs[i].pivot.x, -_childs[i].rect.height * _childs[i].pivot.y, 0);
        }
        
        // Moves the targets up to suit the rect's pivot: a total height of 300 with pivot.y 0.5
        // gives +150, and pivot.y 1 gives 0.
        var offset = _totalSize.y * (1 - _content.pivot.y);

        if (PrintDebug)
        {
            Debug.LogWarning("offset: " + offset + " totalSize: " + _totalSize + " pivot: " + _content.pivot.y);
        }

        for (var i = 0; i < _targets.Count; i++)
        {
            _targets[i] += new Vector3(0, offset, 0);
        }

        SetContentSize();
        SetPositions();
    }

    public void SortedReposition()
    {
        RemoveOldChilds();
        // Sorts by name with ordinal comparison before laying out; a destroyed entry compares as
        // greater.
        _childs.Sort((x, y) => 
        {
            if(x.Destroyed() || y.Destroyed())
            {
                return 1;
            }
            return string.Compare(x.name, y.name, StringComparison.Ordinal);
        } );
        Reposition();
    }

    public int GetColumnsCount()
    {
        return _columns;
    }

    public float GetGridBottomPosition()
    {
        return _minY;
    }

    protected void RemoveOldChilds()
    {
        for (int i = 0; i < _childs.Count; i++)
        {
            if (_childs[i] == null || _childs[i].Destroyed())
            {
                _childs.RemoveAt(i);
                i--;
            }
        }
    }

    protected virtual void SetContentSize()
    {
        if (!_autoContentSize)
        {
            return;
        }

        var anchor = _content.anchoredPosition;
        // Size is the accumulated totals plus the absolute margins and padding.
        var size = new Vector2(_totalSize.x + Math.Abs(_marginX) + Math.Abs(_padding), _totalSize.y + Math.Abs(_marginY) + Math.Abs(_padding));

        if (_dontChangeHeight)
        {
            size.y = _content.sizeDelta.y;
        }

        if (_dontChangeWidth)
        {
            size.x = _content.sizeDelta.x;
        }

        // Skips the write when nothing changed; otherwise the anchored position is restored after
        // resizing so the rect stays in place.
        if (_content.sizeDelta == size)
        {
            return;
        }

        _content.sizeDelta = size;
        _content.anchoredPosition = anchor;
    }

    protected virtual void SetPositions()
    {
        if (_targets.Count == 0)
        {
            return;
        }

        // Turns _maxX into the span from the first target to the rightmost one: targets at 50, 160
        // and 270 give 220.
        _maxX = _maxX - _targets[0].x;

        for (var i = 0; i < _activeChilds.Count; i++)
        {

            if (_align != ChildAlign.Left && _targets.Count > 0)
            {
                // Shifts each target left by half the span and half its own width, e.g. x 50, span
                // 220 and width 100 give -110.
                _targets[i] = new Vector3(_targets[i].x - _maxX / 2 - GetChildSize(_activeChilds[i]).x / 2, _targets[i].y, 0);
            }

            // Coroutines can only start on an active object, so an inactive grid snaps children
            // into place instead.
            if (_useSmoothTween && gameObject.activeSelf && gameObject.activeInHierarchy)
            {
                StartCoroutine(SmoothTween(_activeChilds[i], _targets[i]));
            }
            else
            {
                _activeChilds[i].transform.localPosition = _targets[i];
            }
        }
    }

    public void SetContent()
    {
        if (_content == null && this != null && transform != null)
        {
            _content = GetComponent<RectTransform>();
        }
    }

    private void RefreshChildList()
    {
        _childs.Clear();

        for (int i = 0, c = transform.childCount; i < c; i++)
        {
            var child = transform.GetChild(i);

            // Children tagged SplitParent are never registered.
            if (child.CompareTag("SplitParent"))
            {
                continue;
            }

            AddChild(transform.GetChild(i));
        }
    }

    private IEnumerator SmoothTween(RectTransform trans, Vector3 target)
    {
        var startTime = Time.time;

        // A duration of 0 or less skips the loop and only snaps to the target at the end.
        while (_smoothDuration > 0 && Time.time < startTime + _smoothDuration)
        {

            if (trans == null)
            {
                yield break;
            }

            // Lerps from the current position with a growing fraction, so each frame covers part
            // of what is left; the final assignment below lands exactly on target.
            trans.transform.localPosition = Vector3.Lerp(trans.transform.localPosition, target, (Time.time - startTime) / _smoothDuration);
            yield return new WaitForEndOfFrame();
        }

        if (trans == null)
        {
            yield break;
        }

        trans.transform.localPosition = target;
    }

    protected static bool IsDivisble(int x, int n)
    {
        // Zero columns is treated as one, so every child starts its own row.
        if (n == 0)
        {
            n = 1;
        }

        return x % n == 0;
    }

    protected static Vector2 GetChildSize(RectTransform child)
    {
        return new Vector2(child.rect.width, child.rect.height);
    }

    public void SetPadding(float paddingValue)
    {
        // Only stores the value; layout changes on the next Reposition, unlike the Align setter.
        if (GMath.AlmostEquals(paddingValue, _padding, float.Epsilon))
        {
            return;
        }

        _padding = paddingValue;
    }

    public ChildAlign Align
    {
        get
        {
            return _align;
        }
        set
        {
            if (_align == value)
            {
                return;
            }

            _align = value;
            Reposition();
        }
    }

    public int GetRows()
    {
        // Row count from the last Reposition; it is reset to 1 even when no child is active.
        return _rows;
    }

    public void OverrideMargin(Vector2 margin)
    {
        // Like SetPadding, takes effect only on the next Reposition.
        _marginX = margin.x;
        _marginY = margin.y;
    }

    public int GetActiveChildsCount()
    {
        return _activeChilds.Count;
    }

    public enum ChildAlign
    {
        Left,
        Top
    }
}
