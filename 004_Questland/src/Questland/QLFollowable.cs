/*
 * Keeps a UI element on its target RectTransform every LateUpdate and shows it through its
 * CanvasGroup only while the target's position is in screen range. Otherwise it is moved to a
 * fixed far-off point. Visibility is compared with _isVisible, so the CanvasGroup is toggled only
 * when the state changes.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    using UnityEngine.Rendering;

    [RequireComponent(typeof(CanvasGroup))]
    public class QLFollowable : ExtendedMonoBehaviour
    {
        private const float TABLET_MARGINS_OFFSET_SCALE = 0.82f;
        private bool _isVisible;
        protected CanvasGroup CanvasGroup;

        private RectTransform _transformToFollowWhenisVisble;
        /// <summary>
        /// Static, so every instance shares one off-screen point, set by the first Awake.
        /// </summary>
        private static bool _wasCalculated = false;
        private static Vector3 _positionOffScreen;
        
        protected override void Awake()
        {
            CalculatePositionOffScreen();
            base.Awake();
            this.CanvasGroup = this.GetComponent<CanvasGroup>();
            // Starts hidden; the first Follow that finds the target visible enables it.
            this.CanvasGroup.Disable();
            this._isVisible = false;
        }

        private static void CalculatePositionOffScreen()
        {
            if (_wasCalculated)
                return;

            _wasCalculated = true;
            _positionOffScreen = new Vector3(-5000, 5000, 0f);
        }

        public RectTransform GetRectToFollow()
        {
            return this._transformToFollowWhenisVisble;
        }

        public void SetTransformToFollow(RectTransform toFollow)
        {
            _transformToFollowWhenisVisble = toFollow;
        }

        protected void LateUpdate()
        {
            Follow();
        }

        public void Follow()
        {
            // With no target, the element neither moves nor changes visibility.
            if (this._transformToFollowWhenisVisble == null)
                return;

            bool visible = this.IsVisible();

            // No transition: a visible element keeps tracking its target, and a hidden one stays
            // parked.
            if (this._isVisible == visible)
            {
                if(this._isVisible)
                    this.transform.position = this._transformToFollowWhenisVisble.position;

                return;
            }

            this.transform.position = visible ? this._transformToFollowWhenisVisble.position : _positionOffScreen;
            if (visible)
                this.CanvasGroup.Enable();
            else
                this.CanvasGroup.Disable();
            this._isVisible = visible;

        }

        protected bool IsVisible()
        {
            if (_transformToFollowWhenisVisble == null)
                return false;

            Vector3 cachedPos = this._transformToFollowWhenisVisble.position;

            return cachedPos.IsInScreenRange();
        }
    }
}
