/*
 * Drives one sub-event panel inside an event tab. Setup stores the sub-event, passes it to the
 * optional ranking tab, resizes the side planks and caches the sub-event's tab. OnEnable spawns
 * the left and right plank graphics once and clears the ended flag. Update polls the tab each
 * frame, hiding the ended blocker while the tab runs and fading it in once when the tab expires.
 * Subclasses hook in by overriding Setup, SetScrollToDrag, UseNewSubEventUpdate, Update or
 * OnNewEventProgress, which runs for each NewEventProgressInfo game event. The plank resizing in
 * Setup only reaches planks that an earlier OnEnable has already spawned.
 */
#pragma warning disable 414
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewSubEventBehaviour : QLFollowable
    {
        private const float BLOCKER_FADE_TIME = 0.2f;
        
        [SerializeField]
        private GameObject _buttonGraphic = null;
        [SerializeField] 
        private RectTransform _barPrefab = null;
        [Header("Optional Fields")]
        [SerializeField]
        protected QLSubeventRankingTabBehaviour RankingTab;
        [SerializeField] 
        protected ScrollRectEx ScrollRectEx = null;
        [Header("New Event System")]
        [SerializeField]
        protected CanvasGroup _subEventEndedBlocker;
        /// <summary>
        /// The running blocker fade is kept so that a new fade can stop and unregister the previous
        /// one first.
        /// </summary>
        private TweenBase _blockerFadeAnimation;
        /// <summary>
        /// Set once the ended blocker has been faded in, and while it is true the base Update does
        /// nothing. Setup and OnEnable clear it, so a panel shown again checks expiry anew.
        /// </summary>
        protected bool _hasEnded = false;

        protected SubEvent SubEvent = null;
        protected EventTab EventTab = null;
        private RectTransform _rightPlank = null;
        private RectTransform _leftPlank = null;


        /// <summary>
        /// Yields None when no sub-event is set, so subclasses can compare the type without a null
        /// check.
        /// </summary>
        protected SubeventType SubEventType => SubEvent == null ? SubeventType.None : SubEvent.Type;

        public virtual void Setup(SubEvent subEvent)
        {
            SubEvent = subEvent;
            
            SetupRankingButton();
            SetupPlankSize();

            if (SubEvent != null)
            {
                EventTab = SubEvent.GetTab();
            }

            _hasEnded = false;
        }

        /// <summary>
        /// Returning false turns the base Update into a no-op, for subclasses that run their own
        /// expiry logic.
        /// </summary>
        protected virtual bool UseNewSubEventUpdate() => true;
        
        protected virtual void SetupRankingButton()
        {
            if (RankingTab == null)
            {
                return;
            }
            
            RankingTab.SetSubEvent(SubEvent);
            // The ranking tab is shown only when the sub-event has at least one ranking reward.
            // With no sub-event it is hidden but still receives null.
            RankingTab.SetState(SubEvent != null && SubEvent.RankingRewards.Count > 0);
        }

        protected virtual void Update()
        {
            if (!UseNewSubEventUpdate() || _subEventEndedBlocker == null)
            {
                return;
            }

            // Exits while the tab is unknown or the blocker has already been shown, so the fade
            // starts at most once per ended state.
            if (EventTab == null || _hasEnded)
            {
                return;
            }
            
            // Hides a blocker that is still visible once the tab is live again, for example after
            // Setup has pointed the panel at another sub-event.
            if (!EventTab.IsExpired && _subEventEndedBlocker.IsActive())
            {
                _subEventEndedBlocker.Disable();
            }

            if (!EventTab.IsExpired)
            {
                return;
            }

            if (!_hasEnded)
            {
                _hasEnded = true;
                FadeInBlocker();
            }
            
        }

        protected override void Awake()
        {
            // The blocker starts disabled, so a panel whose event is still running is usable
            // before the first Update.
            if (_subEventEndedBlocker != null)
            {
                _subEventEndedBlocker.Disable();
            }
            
            ListenToEvents(new[]
            {
                GameEventType.NewEventProgressInfo,
            });
            
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            _hasEnded = false;
            SetupLeftAndRightBarGraphic();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            var type = gameEvent.Type;

            switch (type)
            {
                case GameEventType.NewEventProgressInfo :
                    OnNewEventProgress();
                    break;
            }
            
            // The base handler runs after the local one for every event type.
            base.OnGameEvent(gameEvent);
        }

        protected void FadeInBlocker()
        {
            if (_subEventEndedBlocker == null)
            {
                return;
            }

            // Stopping and removing the old tween first keeps two fades from driving the same
            // alpha.
            if (_blockerFadeAnimation != null)
            {
                _blockerFadeAnimation.Stop();
                TweensManager.RemoveAnimation(_blockerFadeAnimation);
                _blockerFadeAnimation = null;
            }
            
            // Raycast blocking and interactability are switched on before the fade begins, so the
            // blocker catches input at once rather than after the 0.2 s fade.
            _subEventEndedBlocker.blocksRaycasts = true;
            _subEventEndedBlocker.interactable = true;

            // Fades from the current alpha to 1, so a partly visible blocker continues from where
            // it is instead of jumping back to 0.
            _blockerFadeAnimation = new TweenCanvasGroupAlpha(_subEventEndedBlocker, _subEventEndedBlocker.alpha, 1f)
            {
                Time = BLOCKER_FADE_TIME,
                Creator = this,
                Easing = TweenEasing.CreateSimple(EasingType.EaseOut, 1f),
                UnscaledTime = true
            };
            _blockerFadeAnimation.Play();
        }
        
        public GameObject GetButtonGraphicPrefab()
        {
            if (_buttonGraphic == null)
            {
                Log.Message(MessageType.Warning, "Event don't have button graphic game object");
                return null;
            }

            return _buttonGraphic;
        }

        /// <summary>
        /// Passes the outer horizontal scroll and its snap to the inner ScrollRectEx when one is
        /// assigned. Panels without one ignore the call.
        /// </summary>
        public virtual void SetScrollToDrag(ScrollRectEx horizontallScroll, ScrollRectSnap horizontalSnap)
        {
            if (ScrollRectEx == null)
            {
                return;
            }
            
            ScrollRectEx.SetParentScroll(horizontallScroll);
            ScrollRectEx.SetParentSnap(horizontalSnap);
        }
        
        private void SetupLeftAndRightBarGraphic()
        {
            SpawnBarGraphic(true);
            SpawnBarGraphic(false);
        }
        
        private void SpawnBarGraphic(bool isRight)
        {
            if (_barPrefab == null)
            {
                return;
            }
            
            var bar = isRight ? _rightPlank : _leftPlank;
            // A plank spawned on an earlier OnEnable is kept, so enabling the panel again does not
            // stack copies.
            if (bar != null)
            {
                return;
            }

            bar = Instantiate(_barPrefab, transform, false);
            if (bar == null)
            {
                GLog.Warning("Spawned plank is null");
                return;
            }
            
            // Moving the plank to the last sibling makes it draw over the panel's other children.
            bar.SetAsLastSibling();
            // Both anchors sit at the same bottom corner, right or left, so the size is offsetMax
            // minus offsetMin. The right plank spans x from -2 to 24 (26 wide), the left plank
            // from -24 to -2 (22 wide), and both are 705 tall.
            bar.anchorMax = isRight? new Vector2(1f, 0f) : Vector2.zero;
            bar.anchorMin = isRight ? new Vector2(1f, 0f) : Vector2.zero;
            bar.offsetMin = isRight ? new Vector2(-2f, 0f) : new Vector2(-24f, 0f);
            bar.offsetMax = isRight ? new Vector2(24f, 705f) :  new Vector2(-2f, 705f);

            if (isRight)
            {
                _rightPlank = bar;
            }
            else
            {
                _leftPlank = bar;
            }
        }

        private void SetupPlankSize()
        {
            // The left plank is lengthened for the sub-event with the biggest priority in its tab,
            // and the right plank for the one with the smallest. Both become 1300 tall and keep
            // their widths.
            var subIsWithSmallestPriority = SubEvent != null && SubEvent.IsWithSmallestPriorityInTab();
            var subIsWithBiggestPriority = SubEvent != null && SubEvent.IsWithBiggestPriorityInTab();
            
            if (_leftPlank != null && subIsWithBiggestPriority)
            {
                _leftPlank.offsetMin = new Vector2(-24f, 0f);
                _leftPlank.offsetMax = new Vector2(-2f, 1300f);
            }

            if (_rightPlank != null && subIsWithSmallestPriority)
            {
                _rightPlank.offsetMin = new Vector2(-2f, 0f);
                _rightPlank.offsetMax = new Vector2(24f, 1300f);
            }
        }

        /// <summary>
        /// An empty hook that subclasses override to react to NewEventProgressInfo.
        /// </summary>
        protected virtual void OnNewEventProgress() {}

        public SubEvent GetSubEvent() => SubEvent;
    }
}
