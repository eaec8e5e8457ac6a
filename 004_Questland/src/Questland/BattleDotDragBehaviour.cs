/*
 * Turns pointer input on one battle dot into merge choices, which it reports through the callbacks
 * held in Config. A press or a short drag counts as a single-dot tap. A longer drag becomes one of
 * eight compass directions, and that direction is offered only if the dot's Possiblities include
 * it and the pointer is still inside Config.ValidRect. While the finger moves, OnDrag reports the
 * current choice through Config.Availability. On release, OnPointerUp and OnEndDrag either commit
 * the choice with Config.EndDrag or clear it by reporting a null dot. Drag handling starts only
 * when Config.StartDragging returns true.
 */
using System;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Questland {
    public class BattleDotDragBehaviour :
        MonoBehaviour,
        IBeginDragHandler,
        IDragHandler,
        IEndDragHandler,
        IPointerUpHandler,
        IPointerDownHandler {

        public BattleDotBehaviour.ShowConfig Config;
        [SerializeField]
        private float _minimumThresholdToMultiJoin = 30f;
        /// <summary>
        /// The direction last offered during the drag; OnEndDrag checks it again against the
        /// release position before committing it.
        /// </summary>
        private BattleDots.Direction _mergeAvailable;
        /// <summary>
        /// Sum of eventData.delta since the press or drag start, so the direction comes from the
        /// whole gesture rather than the last frame.
        /// </summary>
        private Vector2 _movedPosition = Vector2.zero;
        private bool _isDragging;
        /// <summary>
        /// Set on press and while dragging near the dot, and cleared once a directional merge is
        /// offered; OnPointerUp only acts while it is set.
        /// </summary>
        private bool _tapped = false;
        public Vector2 RectPosition = default(Vector2);
        private Camera _mainCamera = null;
        /// <summary>
        /// Caches Camera.main on first use. Unity's null check also treats a destroyed camera as
        /// null, so the camera is looked up again in that case.
        /// </summary>
        private Camera Camera { get { return _mainCamera != null ? _mainCamera : (_mainCamera = Camera.main); } }

        private void GetPositionInUI(Vector2 position, out Vector2 rectPosition) {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                Config.ValidRect,
                position,
                Camera,
                out rectPosition
            );
            // Only the public RectPosition gets this shift by half the root canvas size;
            // IsPossibleMultiMerge tests the unshifted local point.
            rectPosition += new Vector2(CanvasRootBehaviour.RectTransform.rect.width / 2.0f, CanvasRootBehaviour.RectTransform.rect.height / 2.0f);
        }

        public void Setup(BattleDotBehaviour.ShowConfig config) {
            Config = config;
        }

        public void OnBeginDrag(PointerEventData eventData) {
            // When StartDragging is missing or returns false, _isDragging stays false and OnDrag
            // and OnEndDrag ignore the gesture.
            if (Config == null || Config.StartDragging == null || !Config.StartDragging()) { return; }
            _isDragging = true;
            _movedPosition = Vector2.zero;
        }

        private static float GetAngle(Vector2 d) {
            // FromToRotation gives the counter-clockwise z angle from up, so subtracting it from
            // 360 yields a clockwise angle: a drag straight right gives z = 270 and angle 90.
            return 360.0f - Quaternion.FromToRotation(Vector2.up, d).eulerAngles.z;
        }

        public void OnDrag(PointerEventData eventData) {
            if (!_isDragging || Config == null) { return; }
            GetPositionInUI(eventData.position, out RectPosition);
            _movedPosition = _movedPosition + eventData.delta;
            _tapped = true;
            // Example with the default threshold of 30: a summed drag of (40, 0) has length 40 and
            // angle 90, so Right is offered if the dot allows it and the pointer is inside
            // ValidRect. A drag of (10, 5) has length about 11.2 and counts as a tap. A drag of
            // (40, 0) on a dot without Right reports a null dot.
            var direction = AngleToDirection(GetAngle(_movedPosition));
            if (IsPossibleMultiMerge(direction, _movedPosition.magnitude, eventData.position)) {
                _tapped = false;
                _mergeAvailable = direction;
                Config.Availability(Config.Dot, direction);
                return;
            }
            if (IsPossibleSingleTap(_movedPosition.magnitude)) {
                _mergeAvailable = BattleDots.Direction.None;
                Config.Availability(Config.Dot, BattleDots.Direction.None);
                return;
            }
            _mergeAvailable = BattleDots.Direction.None;
            Config.Availability(null, BattleDots.Direction.None);
        }

        private bool IsPossibleMultiMerge(BattleDots.Direction mergeDir, float magnitude, Vector2 pointerPosition) {
            // A direction missing from Possiblities fails the mask test, and None always does
            // because masking with 0 gives 0.
            var isMerge = (Config.Dot.Possiblities & mergeDir) != 0 && magnitude > _minimumThresholdToMultiJoin;
            if (!isMerge) { return false; }
            Vector2 position;
            // Both this point and ValidRect.rect are in the rect's local space, so Contains tells
            // whether the pointer is still over the valid area.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Config.ValidRect, pointerPosition, Camera, out position);
            return Config.ValidRect.rect.Contains(position);
        }

        private bool IsPossibleSingleTap(float magnitude) {
            return magnitude < _minimumThresholdToMultiJoin;
        }

        private static BattleDots.Direction AngleToDirection(float angle) {
            if (angle < 0.0f) { return BattleDots.Direction.None; }
            if (IsAngleInRange(angle, 0)) { return BattleDots.Direction.Top; }
            if (IsAngleInRange(angle, 1)) { return BattleDots.Direction.TopRight; }
            if (IsAngleInRange(angle, 2)) { return BattleDots.Direction.Right; }
            if (IsAngleInRange(angle, 3)) { return BattleDots.Direction.BottomRight; }
            if (IsAngleInRange(angle, 4)) { return BattleDots.Direction.Bottom; }
            if (IsAngleInRange(angle, 5)) { return BattleDots.Direction.BottomLeft; }
            if (IsAngleInRange(angle, 6)) { return BattleDots.Direction.Left; }
            if (IsAngleInRange(angle, 7)) { return BattleDots.Direction.TopLeft; }
            return BattleDots.Direction.None;
        }

        /// <summary>
        /// Sector i spans 45 degrees centred on i * 45 clockwise from up. For i = 0, start is 337.5
        /// and end is 22.5, so the sector wraps and is tested as two ranges. For i = 2, start is
        /// 67.5 and end is 112.5.
        /// </summary>
        private static bool IsAngleInRange(float angle, int iteration) {
            var mod = 45 / 2.0f - 45 * iteration;
            float start = (360 - mod) % 360;
            float end = (start + 45) % 360;
            return start > end ? GMath.InRange(angle, start, 360) || GMath.InRange(angle, 0, end) : GMath.InRange(angle, start, end);
        }

        public void OnEndDrag(PointerEventData eventData) {
            if (!_isDragging || Config == null) { return; }
            if (Config.EndDragging != null) {
                Config.EndDragging();
            }
            _isDragging = false;
            _tapped = false;
            // Checked again with the release position, so a drag that ends outside ValidRect does
            // not merge even if a direction was offered during the drag.
            if (IsPossibleMultiMerge(_mergeAvailable, _movedPosition.magnitude, eventData.position)) {
                if (_mergeAvailable != BattleDots.Direction.None) {
                    Config.EndDrag(Config.Dot, _mergeAvailable);
                }
                return;
            }
            if (IsPossibleSingleTap(_movedPosition.magnitude)) {
                Config.EndDrag(Config.Dot, BattleDots.Direction.None);
                return;
            }
            // A drag longer than the threshold with no valid direction only clears the highlight.
            Config.Availability(null, BattleDots.Direction.None);
        }

        public void OnPointerUp(PointerEventData eventData) {
            // A plain press and release with no drag arrives here with _movedPosition at zero and
            // commits a single-dot EndDrag.
            if (!_tapped) {
                return;
            }
            _tapped = false;
            Config.EndDragging();
            if (IsPossibleSingleTap(_movedPosition.magnitude)) {
                Config.EndDrag(Config.Dot, BattleDots.Direction.None);
                // Clearing this makes a later OnEndDrag for the same release return early, so the
                // tap is not committed a second time.
                _isDragging = false;
            }
            else {
                Config.Availability(null, BattleDots.Direction.None);
            }
            RectPosition = Vector2.zero;
        }

        public void OnPointerDown(PointerEventData eventData) {
            _tapped = true;
            _movedPosition = Vector2.zero;
            RectPosition = Vector2.zero;
            // Highlights the pressed dot alone right away, before any drag movement.
            Config.Availability(Config.Dot, BattleDots.Direction.None);
        }
    }
}
