/*
 * Drives a bottom tab button for an event screen. Its visual is spawned from a prefab, it tracks
 * an active state, and it hosts badges for one sub-event. A click while inactive and not blocked
 * broadcasts DeactivateButtons, which every listening button handles with SetNotActive; the button
 * then activates itself and runs its stored click action. Activation tints or hides the background
 * depending on the events system, starts a blink animation if the prefab has one, marks the
 * sub-event seen and raises EventTabOpened. CreateSubEventBadge must run before SubEventTabId is
 * read or MarkAsSeen does anything.
 */
namespace Questland
{
    using Tornelia.Stone.Extensions;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class QLEventBottomButtonBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private Color _activeTabColor;
        [SerializeField]
        private Image _bgSprite;
        [SerializeField]
        private RectTransform _badgeParent;
        [SerializeField]
        private RectTransform _badgeNewTextParent;       
        [SerializeField]
        private GameObject _loading;
        [SerializeField]
        private Button _button;

        private QLBadge _doneBadge;
        /// <summary>
        /// The counter badge object is not kept, so this flag alone ensures it is created at most
        /// once.
        /// </summary>
        private bool _counterBadgeCreated = false;
        private QLBadge _newTextBadge;

        private QLBlinkAndBump _buttonBlinkAndBump;
        private Action _onClickAction;
        private SubEvent _subEvent;

        private GameObject _buttonBundleObject;

        /// <summary>
        /// Set by BlockEventsScrolling; while true, OnClick ignores clicks.
        /// </summary>
        private bool    _isBlocked = false;

        #region InteractableButton
        public bool IsEnabled
        {
            get 
            {
                return this._button.interactable;
            }
            set 
            {
                this._button.interactable = value;
            }
        }
        #endregion
        
        public SubeventType ButtonSubEventType
        {
            get; 
            private set;
        }

        public bool IsActive
        {
            get; 
            private set;
        }

        public int SubEventTabId
        {
            // Reads the sub-event given to CreateSubEventBadge, so it needs that call first.
            get { return this._subEvent.GetTab().Id; }
        }

        protected override void Awake()
        {
            ListenToEvents(new GameEventType[] { GameEventType.DeactivateButtons, GameEventType.BlockEventsScrolling });

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.DeactivateButtons:
                    SetNotActive();
                    break;
                case GameEventType.BlockEventsScrolling:
                    // The event's parameter must be a boxed bool, or the cast throws.
                    this._isBlocked = (bool)gameEvent.Parameter;
                    break;
                default:
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        public void Setup(Action onClickAction, GameObject buttonPrefab)
        {
            this.SetupButtonFromBundle(buttonPrefab);

            // A null action leaves any earlier action in place, but the prefab has already been
            // replaced.
            if (onClickAction == null)
                return;

            this._onClickAction = onClickAction;
        }

        public void SetLoading()
        {
            this._loading.SetActive(true);
        }

        public void SetupButtonFromBundle(GameObject prefab)
        {
            // The earlier visual is destroyed first, so at most one spawned copy exists; a null
            // prefab then only clears it and leaves the loading indicator as it was.
            if (_buttonBundleObject != null)
            {
                Destroy(_buttonBundleObject);
                _buttonBundleObject = null;
            }

            if (prefab == null)
                return;

            this._loading.SetActive(false);

            GameObject copy = Instantiate(prefab);
            if (copy == null)
            {
                Log.Message(MessageType.Error, "cannot copy game object");
                return;
            }

            _buttonBundleObject = copy;

            // The copy takes this object's layer and sits just after the background in sibling
            // order, so it is drawn above it; its rotation, position and scale are reset relative
            // to the button.
            ResourceLoader.SetLayer(copy.transform, this.gameObject.layer);
            copy.transform.SetParent(this.transform);
            copy.transform.SetSiblingIndex(_bgSprite.transform.GetSiblingIndex() + 1);
            copy.transform.localEulerAngles = Vector3.zero;
            copy.transform.localPosition = Vector3.zero;
            copy.transform.localScale = Vector3.one;
            copy.gameObject.SetActive(true);

            // Null when the prefab has no QLBlinkAndBump, which SetActive and SetNotActive check
            // for.
            _buttonBlinkAndBump = copy.GetComponent<QLBlinkAndBump>();
        }

        public void SetActive()
        {
            this.IsActive = true;

            // The old events system marks the active tab by tint; the new one hides the background
            // instead, and SetNotActive reverses either.
            if (!GameMaster.World.EventNew.IsUsingNewEventsSystem)
            {
                this._bgSprite.color = this._activeTabColor;
            }
            else
            {
                _bgSprite.gameObject.Deactivate();
            }

            if (this._buttonBlinkAndBump != null)
            {
                this._buttonBlinkAndBump.StartBlinkAndBump();
            }

            this.MarkAsSeen();

            // EventTabOpened is the refresh event of the new-text badge, so it re-evaluates once
            // the sub-event is marked seen.
            GameMaster.Events.Rise(GameEventType.EventTabOpened);
        }

        public void SetNotActive()
        {
            if (!GameMaster.World.EventNew.IsUsingNewEventsSystem)
            {
                this._bgSprite.color = Color.white;
            }
            else
            {
                _bgSprite.gameObject.Activate();
            }

            this.IsActive = false;

            if (this._buttonBlinkAndBump != null)
            {
                this._buttonBlinkAndBump.StopBlinkAndBump();
            }
        }

        public void OnClick()
        {
            // An active or blocked button ignores clicks, so repeated taps do not broadcast again.
            if (this.IsActive || _isBlocked)
                return;

            // This button also listens for DeactivateButtons, so the broadcast goes before
            // SetActive to keep it from undoing this button's own activation when handled on the
            // spot.
            GameMaster.Events.Rise(GameEventType.DeactivateButtons);
            this.SetActive();

            if (this._onClickAction != null)
                this._onClickAction();
        }

        public void CreateSubEventBadge(SubEvent subevent)
        {
            SubeventType subeventType = subevent.Type;
            this.ButtonSubEventType = subeventType;
            this._subEvent = subevent;

            // "New" shows only while the sub-event is new, has no free spins and has nothing to
            // claim.
            QLBadgeNewText badgeNewText = new QLBadgeNewText(() =>
            {
                return subevent.IsNewEvent() && BadgeActions.HowManyFreeSpinsGotEvent(subeventType) == 0 && !BadgeActions.IsEventGotSomethingToClaimNew(subeventType);
            });

            QLBadgeDone badgeDoneBadge = new QLBadgeDone(() => { return BadgeActions.IsEventGotSomethingToClaimNew(subeventType); });

            QLBadgeCounter badgeCounter = null;
            // Only Spin1 to Spin5 get a counter of free spins.
            switch (subeventType)
            {
                case SubeventType.Spin1:
                case SubeventType.Spin2:
                case SubeventType.Spin3:
                case SubeventType.Spin4:
                case SubeventType.Spin5:
                    badgeCounter = new QLBadgeCounter(() => { return BadgeActions.HowManyFreeSpinsGotEvent(subeventType); });
                    break;
            }

            // Each badge is created only once; later calls change ButtonSubEventType and
            // _subEvent, but the badges keep the delegates built on the first call.
            if(this._doneBadge == null)
            {
                _doneBadge = QLBadge.CreateBadge(new QLBadge.Config
                {
                    Parent = _badgeParent,
                    Events = BadgeActions.GameEventsForRefreshingEventBadges(),
                    DoneDelegate = badgeDoneBadge
                });
            }

            if(badgeCounter != null && this._counterBadgeCreated == false)
            {
                this._counterBadgeCreated = true;
                QLBadge.CreateBadge(new QLBadge.Config
                {
                    Parent = _badgeParent,
                    Events = BadgeActions.GameEventsForRefreshingEventBadges(),
                    CounterDelegate = badgeCounter
                });
            }

            if(this._newTextBadge == null)
            {
                this._newTextBadge = QLBadge.CreateBadge(new QLBadge.Config
                {
                    Parent = _badgeNewTextParent,
                    Events = new System.Collections.Generic.HashSet<GameEventType>() { GameEventType.EventTabOpened },
                    NewTextDelegate = badgeNewText
                });
            }
        }

        void MarkAsSeen()
        {
            // Does nothing until CreateSubEventBadge has supplied a sub-event.
            if (_subEvent == null)
                return;

            _subEvent.MarkAsSeen();
        }
    }
}
