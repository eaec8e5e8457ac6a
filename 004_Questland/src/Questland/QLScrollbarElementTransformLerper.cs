/*
 * Animates one RectTransform as a ScrollRect scrolls horizontally. The normalized position within
 * a configured range becomes a 0-1 factor that drives both the anchored position and the local
 * scale between two endpoints. Updates run only from the ScrollRect's value-changed event, so
 * nothing is applied before the first scroll.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
public class QLScrollbarElementTransformLerper : MonoBehaviour {
    [SerializeField] private ScrollRect _scrollbar;

    [SerializeField] private RectTransform _transformToLerp;

    [SerializeField] private float _minScrollbarValue;
    [SerializeField] private float _maxScrollbarValue;

    [Header("Local Size of Element")] [SerializeField] private Vector2 _fromSize;

    [SerializeField] private Vector2 _toSize;

    [Header("Local Position of Element")] [SerializeField]
    private Vector2 _fromPosition;

    [SerializeField] private Vector2 _toPosition;

    private Vector2? _anchoredPosition;
    /// <summary>
    /// Starts outside 0-1 so the first event always applies.
    /// </summary>
    private float _lastCalculatedValue = -1f;

    private void Awake() {
        if ( _scrollbar == null ) {
            Log.Message( MessageType.Warning , "Scrollbar to lerp element is null" );
            return;
        }

        _scrollbar.onValueChanged.AddListener(OnScrollbarChanged);
    }

    private void OnScrollbarChanged( Vector2 changed ) {
        if ( _transformToLerp == null ) {
            return;
        }

        var calculatedValue = Calculate();

        // Factors within 0.005 of the last applied one are skipped.
        if ( Tornelia.Stone.GMath.AlmostEquals( calculatedValue , _lastCalculatedValue , 0.005f ) ) {
            return;
        }

        _lastCalculatedValue = calculatedValue;
        SetPosition( _lastCalculatedValue );
        SetSize( _lastCalculatedValue );
    }

    private void SetSize( float calculatedValue ) {
        var lerpSize = Vector2.Lerp( _fromSize , _toSize , calculatedValue );
        // The size pair is applied as local scale, not as rect size.
        _transformToLerp.localScale = lerpSize;
    }

    private void SetPosition( float calculatedValue ) {
        var lerpPosition = Vector2.Lerp( _fromPosition , _toPosition , calculatedValue );
        _transformToLerp.anchoredPosition = lerpPosition;
    }

    /// <summary>
    /// Clamps the scroll position into the range, snaps values within 0.005 of either end to
    /// exactly 0 or 1, and otherwise maps linearly. Example: a range of 0.2-0.6 and a position of
    /// 0.5 give 0.75.
    /// </summary>
    private float Calculate() {
        var scrollValue = _scrollbar.horizontalNormalizedPosition;

        scrollValue = Mathf.Min( scrollValue , _maxScrollbarValue );
        scrollValue = Mathf.Max( scrollValue , _minScrollbarValue );
        if ( Tornelia.Stone.GMath.AlmostEquals( scrollValue , _minScrollbarValue , 0.005f ) ) {
            return 0f;
        }

        if ( Tornelia.Stone.GMath.AlmostEquals( scrollValue , _maxScrollbarValue , 0.005f ) ) {
            return 1f;
        }

        return ( scrollValue - _minScrollbarValue ) / ( _maxScrollbarValue - _minScrollbarValue );
    }
}
}
