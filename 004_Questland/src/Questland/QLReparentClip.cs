/*
 * Keeps UI elements attached to on-screen markers; the movable transform, marker and canvas group
 * at the same index form one element. Each Update checks whether the marker lies in screen range.
 * A visible element is shown, made interactive and moved onto its marker, while a hidden one is
 * faded out, made non-interactive and moved to x -1000. Group state is rewritten only when
 * visibility changes, apart from a first pass that applies it to every element. With deferred
 * initialization nothing runs until Initialize is called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland {
public class QLReparentClip : MonoBehaviour {
    [SerializeField] private RectTransform _originalParent;
    [SerializeField] private bool _deferredInitialization;

    [SerializeField] private List<RectTransform> _movableTransforms = new List<RectTransform>();
    [SerializeField] private List<RectTransform> _markers = new List<RectTransform>();
    [SerializeField] private List<CanvasGroup> _canvasGroups = new List<CanvasGroup>();

    /// <summary>
    /// The last visibility applied to each element, index-aligned with the three lists.
    /// </summary>
    private bool[] _enabledElements;
    private bool _hasBeenInitialized;
    private bool _firstUpdateDone;

    protected void Awake() {
        if ( _deferredInitialization ) {
            return;
        }

        Initialize();
    }

    public void Initialize() {
        if ( _hasBeenInitialized ) {
            return;
        }

        // The flag array is sized from the canvas groups when initializing; members added
        // afterwards grow it in AddMember.
        _enabledElements = new bool[_canvasGroups.Count];

        for ( int i = 0 , iMax = _enabledElements.Length; i < iMax; i++ ) {
            _enabledElements[ i ] = true;
        }

        _hasBeenInitialized = true;
    }

    protected void Update() {
        if ( !_hasBeenInitialized ) {
            return;
        }

        for ( int i = 0 , iMax = _markers.Count; i < iMax; i++ ) {
            var inRange = QLUIUtils.IsInScreenRange( _markers[ i ].position );
            // When visibility is unchanged, only the follow step is needed, and only while the
            // element is visible.
            if ( _firstUpdateDone && _enabledElements[ i ] == inRange ) {
                if ( inRange ) {
                    _movableTransforms[ i ].transform.position = _markers[ i ].transform.position;
                }
                continue;
            }

            _canvasGroups[ i ].alpha = inRange ? 1 : 0;
            _canvasGroups[ i ].interactable = inRange;
            _canvasGroups[ i ].blocksRaycasts = inRange;
            _movableTransforms[ i ].transform.position = inRange
                ? _markers[ i ].transform.position
                : new Vector3( -1000.0f , 0.0f , 0.0f );

            _enabledElements[ i ] = inRange;
        }

        _firstUpdateDone = true;
    }

    public void AddMember( RectTransform movableTransform , RectTransform marker , CanvasGroup canvasGroup ) {
        _movableTransforms.Add( movableTransform );
        _markers.Add( marker );
        _canvasGroups.Add( canvasGroup );

        if ( _hasBeenInitialized && _enabledElements.Length < _canvasGroups.Count ) {
            int oldLength = _enabledElements.Length;
            System.Array.Resize( ref _enabledElements , _canvasGroups.Count );
            for ( int i = oldLength; i < _enabledElements.Length; i++ ) {
                _enabledElements[ i ] = true;
            }
            // Forces the next Update to reapply state to every element, including the new one.
            _firstUpdateDone = false;
        }
    }
}
}
