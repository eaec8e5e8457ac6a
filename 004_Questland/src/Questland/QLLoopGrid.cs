/*
 * Lays out a scrolling grid of data items while reusing a limited pool of created MonoBehaviours.
 * Callers add items and supply creation and update delegates. Reposition computes one target
 * position per item (at least MinCount of them) and creates pool members up to _maxVisibleItems.
 * LateUpdate measures how far _positioner has moved from its recorded origin, turns that into a
 * count of skipped items and rotates the pool so that members that scrolled out are reused on the
 * other side. SetPositions then moves each member to the target of its item index plus
 * SkipItemsCount and hands it its item through OnUpdateGridItemDelegate.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland {
public class QLLoopGrid : QLGrid {
    public delegate MonoBehaviour OnGridItemCreate();

    public delegate void OnUpdateGridItem( object item , MonoBehaviour item_behaviour , int index );

    public delegate void OnPositionsSet();

    public delegate MonoBehaviour OnGridItemCreateExpanded( Transform parent );

    /// <summary>
    /// One preset per screen ratio; UpdateForCurrentRatio applies only the fields whose matching
    /// _change flag is set.
    /// </summary>
    [Serializable]
    public class RatioPreset : ScreenRatioSetting {
        public Vector2 SlotSize;
        public int MaxVisibleItems;
        public float Padding;
        public int ColumnsCount;
    }

    [Header("PRESETS FOR DIFFERENT RATIO")]
    [SerializeField] private RatioPreset[] _settings;

    [SerializeField] private bool _changeSlotSize;
    [SerializeField] private bool _changeMaxVisibleItems;
    [SerializeField] private bool _changePadding;
    [SerializeField] private bool _changeColumnsCount;

    [Header("Settings")] [SerializeField] protected Vector2 _slotSize;

    [SerializeField] protected Transform _positioner;
    [SerializeField] protected int _repositionOffset;
    [SerializeField] protected RectTransform _lastObject;
    [SerializeField] protected bool _horizontal;

    [SerializeField] protected int _maxVisibleItems = 50;

    protected readonly List<object> _items = new List<object>();
    /// <summary>
    /// Extra vertical offset keyed by item index. It is applied to the item that follows the key,
    /// and only when GameMaster.Flags.LoopGridLineSpacing is on.
    /// </summary>
    public readonly Dictionary< int , int > LineSpacing = new Dictionary<int , int>();
    /// <summary>
    /// Minimum number of layout slots; slots beyond the item list get a null item in the update
    /// delegate.
    /// </summary>
    public int MinCount;

    // System vars
    protected Vector3 _initialPosition;
    /// <summary>
    /// Set when items are added; LateUpdate runs the pending Reposition after its scroll handling.
    /// </summary>
    private bool _shouldReposition;
    /// <summary>
    /// The pool in display order: the member at index 0 shows item SkipItemsCount. LateUpdate
    /// rotates this list instead of recreating members.
    /// </summary>
    protected readonly List<MonoBehaviour> _createdBehaviours = new List<MonoBehaviour>();

    /// <summary>
    /// Caches each pool member's RectTransform for activation and deactivation.
    /// </summary>
    protected readonly Dictionary<MonoBehaviour , RectTransform> _widgets
        = new Dictionary<MonoBehaviour , RectTransform>();

    public int SkipItemsCount { get; protected set; }

    public OnGridItemCreate OnGridItemCreateDelegate;
    public OnUpdateGridItem OnUpdateGridItemDelegate;
    public OnPositionsSet OnPositionsSetDelegate;
    public OnGridItemCreateExpanded OnGridItemCreateExpandedDelegate;

  
    private void Awake() {
        ResetPositioner();
    }

    public int CreatedBehavioursCount {
        get { return _createdBehaviours != null ? _createdBehaviours.Count : 0; }
    }

    public int MaximalVisibleBehaviours {
        get { return _maxVisibleItems; }
    }

    public List<MonoBehaviour> GetCreatedBehaviours() {
        return new List<MonoBehaviour>( _createdBehaviours );
    }

    /// <summary>
    /// Stores the positioner's current local position, shifted by _repositionOffset on the scroll
    /// axis, as the origin for skip counting. Example: vertical, offset 20, slot height 100,
    /// padding 10; the first row is skipped only once the content has moved 130 from this position.
    /// </summary>
    public virtual void ResetPositioner() {
        if ( _positioner != null ) {
            _initialPosition = _positioner.localPosition;
            _initialPosition += _horizontal
                ? new Vector3( _repositionOffset , 0.0f )
                : new Vector3( 0.0f , _repositionOffset );
        }

        Reposition();
    }

    protected virtual void LateUpdate() {
        if ( _positioner == null ) {
            return;
        }

        // A pending reposition is only handled once the pool has members. Until then Reposition
        // has to run by another path, as Awake does through ResetPositioner.
        if ( _createdBehaviours.Count == 0 ) {
            return;
        }

        var delta = _positioner.localPosition - _initialPosition;
        // Counts the whole slots scrolled, truncated toward zero. Horizontal scrolling moves
        // content toward negative x, hence the negated divisor. Example: vertical, slot 100,
        // padding 10 and delta.y 250 give 2 rows.
        var newSkipItemsCount = _horizontal
            ? ( int ) ( delta.x / -( _slotSize.x + _padding ) )
            : ( int ) ( delta.y / ( _slotSize.y + _padding ) );
        if ( newSkipItemsCount < 0 ) {
            newSkipItemsCount = 0;
        }

        // Vertical scrolling skips whole rows, so the row count becomes an item count; with 3
        // columns, 2 rows become 6 items. Horizontal scrolling counts single items.
        newSkipItemsCount *= _horizontal ? 1 : GetColumnsCount();
        if ( SkipItemsCount != newSkipItemsCount ) {
            var diff = Mathf.Abs( SkipItemsCount - newSkipItemsCount );
            // Scrolling forward moves front members to the back, and scrolling back moves the last
            // members to the front, one step per changed item. SetPositions then gives each member
            // its new item.
            if ( SkipItemsCount < newSkipItemsCount ) {
                for ( var i = 0; i < diff; i++ ) {
                    var element = _createdBehaviours[ 0 ];
                    _createdBehaviours.RemoveAt( 0 );
                    _createdBehaviours.Add( element );
                }
            } else {
                for ( var i = 0; i < diff; i++ ) {
                    var index = _createdBehaviours.Count - 1;
                    var element = _createdBehaviours[ index ];
                    _createdBehaviours.RemoveAt( index );
                    _createdBehaviours.Insert( 0 , element );
                }
            }

            SkipItemsCount = newSkipItemsCount;
            SetPositions();
            if ( OnPositionsSetDelegate != null ) {
                OnPositionsSetDelegate();
            }
        }

        if ( _shouldReposition ) {
            Reposition();
            _shouldReposition = false;
        }
    }

    public void AddGridItem( object item ) {
        // Null items are rejected with a warning; other items wait for the scheduled reposition in
        // LateUpdate.
        if ( item == null ) {
            Log.Message( MessageType.Warning , "trying to add null item to grid" );
            return;
        }

        _items.Add(item);
        ScheduleReposition();
    }

    public void AddGridItems<T>( IEnumerable<T> list , bool clearCurrent = true ) {
        // Clearing runs before the null check, so a null list with clearCurrent still empties the
        // item list.
        if ( clearCurrent ) {
            RemoveAllGridItems();
        }

        if ( list == null ) {
            GLog.Warning( "trying to add null list of items to the grid" );
            return;
        }

        foreach ( var item in list ) {
            _items.Add( item );
        }

        ScheduleReposition();
    }

    private void ScheduleReposition() {
        _shouldReposition = true;
    }

    /// <summary>
    /// Only clears the list; targets and pool members stay as they are until the next Reposition.
    /// </summary>
    public void RemoveAllGridItems() {
        _items.Clear();
    }

    public int ItemsCount() {
        return _items.Count;
    }

    public void RefreshAllItems() {
        SetPositions();
    }

    /// <summary>
    /// Rebuilds every target position from scratch. It applies the ratio presets, resets the base
    /// layout state, creates missing pool members and walks the items left to right and top to
    /// bottom. It then sizes the content, centres the columns and places the pool.
    /// </summary>
    public override void Reposition( bool refreshChilds = false ) {
        if ( this == null || this.Destroyed() ) {
            return;
        }

        UpdateForCurrentRatio();
        SetContent();
        _targets.Clear();
        _maxX = 0;
        _minY = 0;
        _rows = 1;
        _totalSize = Vector2.zero;

        if ( _content == null ) {
            GLog.Warning( "_content or _content in QlLoopGrid is null" );
            return;
        }

        // With any alignment other than Left, x starts at 0 and FixXPosition centres the columns
        // afterwards.
        var x = _align != ChildAlign.Left ? 0f : _content.rect.xMin + _marginX;
        var y = _content.rect.yMax - _marginY;

        var position = new Vector3();
        var previousSlotSize = new Vector2();
        var previousPosition = new Vector3();
        // MinCount can add empty layout slots past the real items.
        var itemsCount = Mathf.Max(MinCount, _items.Count);

        // Pool members beyond the slot count are activated here; SetPositions deactivates those
        // that are left without a target.
        for ( int i = itemsCount; i < _createdBehaviours.Count; i++ ) {
            RectTransform rectTrans;
            if ( _widgets.TryGetValue( _createdBehaviours[ i ] , out rectTrans ) ) {
                rectTrans.gameObject.Activate();
            }
        }

        var highestRowSize = 0f;
        var clampSpacing = 0;

        for ( int i = 0; i < itemsCount; i++ ) {
            // Members are created only while the pool is under _maxVisibleItems; later items get
            // targets but no member of their own.
            if ( i < _maxVisibleItems && i >= _createdBehaviours.Count ) {
                MonoBehaviour item;
                // The expanded delegate receives this transform, and its result is kept as
                // returned, without the reparenting and transform reset done on the other path.
                if ( OnGridItemCreateExpandedDelegate != null ) {
                    item = OnGridItemCreateExpandedDelegate( transform );
                } else {
                    if ( OnGridItemCreateDelegate == null ) {
                        GLog.Error( "`OnGridItemCreateDelegate` delegate is not set!" );
                        continue;
                    }

                    item = OnGridItemCreateDelegate();
                    if ( item == null ) {
                        GLog.Error( "Created monobehaviour from set OnGridItemCreateDelegate is null" );
                        continue;
                    }

                    if ( item.transform.parent != transform ) {
                        item.transform.SetParent( transform );
                    }

                    item.transform.localScale = Vector3.one;
                    item.transform.localPosition = Vector3.zero;
                }

                _createdBehaviours.Add( item );
                _widgets[ item ] = item.GetComponent( typeof( RectTransform ) ) as RectTransform;
            }

            // Positions are slot centres. Example with slot 100x100, padding 10, 3 columns and x,
            // y at 0: items 0 to 2 sit at x 50, 160 and 270 on y -50, and item 3 starts a new row
            // at (50, -160).
            if ( i == 0 ) {
                position.x = x + _slotSize.x / 2f;
                position.y = y - _slotSize.y / 2f;

                _totalSize.x += _slotSize.x + _padding;
                _totalSize.y += _slotSize.y + _padding;
            } else if ( IsDivisble( i , GetColumnsCount() ) ) {
                position.x = x + _slotSize.x / 2f;
                position.y = previousPosition.y - previousSlotSize.y / 2f - _slotSize.y / 2f - _padding;
                _rows++;

                _totalSize.y += _slotSize.y + _padding;
                highestRowSize = Mathf.Max( highestRowSize , _totalSize.x );
                _totalSize.x = 0;
            } else {
                position.x = previousPosition.x + previousSlotSize.x / 2f + _slotSize.x / 2f + _padding;

                _totalSize.x += _slotSize.x + _padding;
            }

            _maxX = Mathf.Max( _maxX , position.x );

            //clamping line spacing
            if ( GameMaster.Flags.LoopGridLineSpacing ) {
                int spacing;
                if ( LineSpacing.TryGetValue(i - 1, out spacing) ) {
                    position.y -= spacing;
                    clampSpacing += spacing;
                }
            }

            _minY = Mathf.Min( _minY , position.y );
            _targets.Add( position );
            previousPosition = position;
            previousSlotSize = _slotSize;
        }

        // The last row is not compared inside the loop, so it is folded in here.
        _totalSize.x = Mathf.Max( highestRowSize , _totalSize.x );
        _totalSize.y += clampSpacing;

        // An active trailing object adds its height to the content and is moved to anchored
        // position zero.
        if ( _lastObject != null && _lastObject.gameObject != null && _lastObject.gameObject.activeSelf ) {
            _totalSize.y += _lastObject.rect.height;
            _lastObject.anchoredPosition = Vector2.zero;
        }

        SetContentSize();
        FixXPosition();
        SetPositions();
    }

    /// <summary>
    /// Turns _maxX into the span between the first and the rightmost slot centres. Unless the
    /// alignment is Left, it then shifts every target left by half that span plus half a slot. With
    /// the example above, a span of 220 and a shift of 160 move the centres 50, 160 and 270 to
    /// -110, 0 and 110.
    /// </summary>
    private void FixXPosition() {
        if ( _targets.Count <= 0 ) {
            return;
        }

        _maxX = _maxX - _targets[ 0 ].x;
        if ( _align == ChildAlign.Left ) {
            return;
        }

        for ( var i = 0; i < _targets.Count; i++ ) {
            _targets[ i ] = new Vector3( _targets[ i ].x - _maxX / 2f - _slotSize.x / 2f , _targets[ i ].y );
        }
    }

    /// <summary>
    /// Pool member i shows item i + SkipItemsCount, and members past the last target are
    /// deactivated. Split UI is positioned and split on first use and later moved through
    /// ChangeLocalPosition. Slots past the item list pass a null item.
    /// </summary>
    protected override void SetPositions() {
        for ( var i = 0; i < _createdBehaviours.Count; i++ ) {
            var index = i + SkipItemsCount;
            if ( index >= _targets.Count ) {
                _widgets[ _createdBehaviours[ i ] ].gameObject.Deactivate();
                continue;
            }

            _widgets[ _createdBehaviours[ i ] ].gameObject.Activate();
            var splittableUI = _createdBehaviours[ i ] as ISplittableUI;
            if ( splittableUI != null ) {
                if ( !splittableUI.IsSplitted ) {
                    _createdBehaviours[ i ].transform.localPosition = _targets[ index ];
                    splittableUI.Split();
                } else {
                    splittableUI.ChangeLocalPosition( _targets[ index ] );
                }
            } else {
                _createdBehaviours[ i ].transform.localPosition = _targets[ index ];
            }


            if ( OnUpdateGridItemDelegate != null ) {
                OnUpdateGridItemDelegate( index < _items.Count ? _items[ index ] : null , _createdBehaviours[ i ] ,
                    index );
            } else {
                Log.Message( MessageType.Warning , "`OnUpdateGridItemDelegate` delegate is not set!" );
            }
        }
    }

    public int GetSlotWidth() {
        return (int) _slotSize.x;
    }

    public int GetSlotHeight() {
        return (int) _slotSize.y;
    }

    /// <summary>
    /// Without the flag, only positions and item updates are refreshed. With it, a full Reposition
    /// runs when the pool is empty, when the pool is below both the pool limit and the item count
    /// (&amp;&amp; binds before ||), or when it is below MinCount.
    /// </summary>
    public void RefreshCurrent( bool useRepositionIfNeeded = false ) {
        if ( !useRepositionIfNeeded ) {
            SetPositions();
            return;
        }

        if ( CreatedBehavioursCount <= 0 || CreatedBehavioursCount < MaximalVisibleBehaviours &&
            CreatedBehavioursCount < ItemsCount() ) {
            GLog.Info( "Doing reposition instead of refresh current because item count is bigger then created behaviours" );
            Reposition();
            return;
        }

        if ( CreatedBehavioursCount < MinCount ) {
            GLog.Info( "Doing reposition instead of refresh current because created behaviours count is smaller then MinCount" );
            Reposition();
            return;
        }

        SetPositions();
    }

    /// <summary>
    /// Visits pool members in their current display order.
    /// </summary>
    public void ForEachElement( Action<MonoBehaviour> action ) {
        for ( int i = 0 , iMax = _createdBehaviours.Count; i < iMax; i++ ) {
            action( _createdBehaviours[ i ] );
        }
    }

    /// <summary>
    /// Interpolates between the two presets around the screen ratio. Mathf.Lerp clamps its factor
    /// to 0-1, so ratios outside the presets use the nearest one. Example: a factor of 0.25 between
    /// 40 and 60 visible items gives 45. Slot size is truncated to whole units, and the column
    /// count is rounded.
    /// </summary>
    protected void UpdateForCurrentRatio() {
        RatioPreset ratioA;
        RatioPreset ratioB;
        float ratio;

        if ( !ScreenRatioSetting.GetForCurrentRatio( _settings , out ratioA , out ratioB , out ratio ) ) {
            return;
        }

        if ( _changeSlotSize ) {
            _slotSize = new Vector2(
                ( int )Mathf.Lerp( ratioA.SlotSize.x , ratioB.SlotSize.x , ratio ) ,
                ( int )Mathf.Lerp( ratioA.SlotSize.y , ratioB.SlotSize.y , ratio ) );
        }

        if ( _changeMaxVisibleItems ) {
            _maxVisibleItems = ( int )Mathf.Lerp( ratioA.MaxVisibleItems , ratioB.MaxVisibleItems , ratio );
        }

        if ( _changePadding ) {
            _padding = Mathf.Lerp( ratioA.Padding , ratioB.Padding , ratio );
        }

        if ( !_changeColumnsCount ) {
            return;
        }

        _columns = Mathf.RoundToInt( Mathf.Lerp( ratioA.ColumnsCount , ratioB.ColumnsCount , ratio ) );
    }
}
}
