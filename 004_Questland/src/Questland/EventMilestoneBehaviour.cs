/*
 * Drives one milestone row of a sub-event: its reward icons, a progress text, a claim button and a
 * claimed marker. Setup stores the sub-event, the milestone index, that milestone's reward and its
 * required value, then runs every setup step. Progress is read from the shared event progress by
 * sub-event type. NewEventProgressInfo and EventMilestoneClaimed events re-run only the progress
 * and button steps. A claim marks the reward taken locally, tells other rows through game events,
 * and raises EventMilestoneClaimButtonEnabled false so each listening row ignores claims until the
 * server request answers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class EventMilestoneBehaviour : ExtendedMonoBehaviour
    {

        [SerializeField]
        List<RectTransform> _itemIconParents = null;

        [SerializeField]
        QLButtonLoader _claimButton = null;

        [SerializeField]
        TextMeshProUGUI _dayLabel = null;

        [SerializeField]
        TextMeshProUGUI _labelClaimed = null;

        [SerializeField]
        TextMeshProUGUI _progressInfoNameLabel = null;

        [SerializeField]
        TextMeshProUGUI _progressInfoLabel = null;

        [SerializeField]
        GameObject _fakeClaimedButton = null;

        [SerializeField, Header("graphics for different types of subevents")]
        GameObject[] _listOfLeftGameObjects = null;

        /// <summary>
        /// Null until Setup runs; every helper treats null as "no sub-event" and falls back to
        /// empty text, hidden icons or a value of 0.
        /// </summary>
        SubEvent _subEvent = null;

        int _milestoneIndex = 0;
        int _requairedValue = 0;

        /// <summary>
        /// Sub-event type whose name text is already in the label, so SetupInfoNameLabel can skip
        /// the lookup when the type has not changed.
        /// </summary>
        SubeventType _infoLabelTextType = SubeventType.Unknown;

        /// <summary>
        /// Icons created per parent slot index, reused across Setup calls so icons are not spawned
        /// again.
        /// </summary>
        readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

        /// <summary>
        /// Progress for this row's sub-event type, or 0 while either the progress or the sub-event
        /// is missing.
        /// </summary>
        int CurrentValue => Progress != null && _subEvent != null ? Progress.GetSubEventProgress(_subEvent.Type) : 0;

		/// <summary>
		/// True only for top-up sub-events on the milestone the player is working toward. With
		/// required values 100 and 300 and progress 150, milestone 0 gives false (150 &gt;= 100)
		/// and milestone 1 gives true (100 &lt;= 150 &lt; 300). The claim button then turns into a
		/// gem shop shortcut.
		/// </summary>
		bool IsCurrentButNotClaimable
		{
			get
            {
				if (_subEvent == null || (_subEvent.Type != SubeventType.TopupPremium && _subEvent.Type != SubeventType.TopupPremiumDaily))
				{
					return false;
				}

				// The first milestone has no previous threshold, so it counts as current whenever
				// it is untaken and not yet reached.
				if (_milestoneIndex == 0 && !_reward.IsTaken && CurrentValue < _requairedValue)
				{
					return true;
				}

				if (_milestoneIndex > 0)
                {
					int prevMilestoneRequairedValue = _subEvent.GetMilestoneRequiredValue(_milestoneIndex - 1);
					if (_milestoneIndex > 0 && CurrentValue >= prevMilestoneRequairedValue && CurrentValue < _requairedValue)
					{
						return true;
					}
				}

				return false;
            }
        } 

        bool _isClaimButtonBlocked = false;

        EventProgress Progress => GameMaster.World.EventNew.Progress;

        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.LocalizationChanged,
                GameEventType.NewEventProgressInfo,
                GameEventType.EventMilestoneClaimed,
                GameEventType.EventMilestoneClaimButtonEnabled
            );
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.EventMilestoneClaimButtonEnabled:
                    // The parameter carries "enabled", so false blocks claims. The value is
                    // broadcast, so every row listening to this event changes together.
                    _isClaimButtonBlocked = !(bool)gameEvent.Parameter;
                    break;

                case GameEventType.NewEventProgressInfo:
                case GameEventType.EventMilestoneClaimed:
                    SetupProgressInfoLabel();
                    SetupClaimButton();
                    SetupClaimedButton();
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }

        protected override void UpdateLocalization()
        {
            _labelClaimed.text = Lexicon.Get(LexiconTags.T_CLAIMED);
            base.UpdateLocalization();
        }

        Reward _reward = null;

        static System.Action<EventsGetRewardRequest> dsd;

        public void Setup(SubEvent subEvent, int milestoneIndex)
        {
            _subEvent = subEvent;
            _milestoneIndex = milestoneIndex;

            _reward = _subEvent?.GetReward(_milestoneIndex);
            _requairedValue = _subEvent?.GetMilestoneRequiredValue(_milestoneIndex) ?? 0;
            // Clears any block left over from an earlier sub-event before the button is rebuilt.
            _isClaimButtonBlocked = false;

            SetupRewards();
            SetupProgressInfoLabel();
            SetupClaimButton();
            SetupClaimedButton();
            SetupCorrectLeftIcon();
            SetupInfoNameLabel();
        }

        void SetupInfoNameLabel()
        {
            if (_subEvent == null)
            {
                _progressInfoNameLabel.text = string.Empty;
                return;
            }

            // Text is fetched once per type. A row set up again with the same type keeps its text.
            if (_subEvent.Type == _infoLabelTextType)
            {
                return;
            }

            switch (_subEvent.Type)
            {
                case SubeventType.SpendPremium:
                    _progressInfoNameLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_PROGRESS_DESCRIPTION_SPEND");
                    break;

                case SubeventType.TopupPremium:
                    _progressInfoNameLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_PROGRESS_DESCRIPTION_TOPUP");
                    break;

                case SubeventType.SpendPremiumDaily:
                    _progressInfoNameLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_PROGRESS_DESCRIPTION_DAILY_SPEND");
                    break;

                case SubeventType.TopupPremiumDaily:
                    _progressInfoNameLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_PROGRESS_DESCRIPTION_DAILY_TOPUP");
                    break;

                case SubeventType.NoobWeek:
					_progressInfoNameLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_PROGRESS_DESCRIPTION_NOOB_WEEK");
                    break;
					
                default:
                    _progressInfoNameLabel.text = string.Empty;
                    break;
            }

            _infoLabelTextType = _subEvent.Type;
        }

        void SetupCorrectLeftIcon()
        {
			// A missing sub-event maps to Unknown, which gives index -1, so every left graphic is
			// switched off.
			int indexToActive = GetIndexForIconBySubEventType(_subEvent != null ? _subEvent.Type : SubeventType.Unknown);

			for (int i = 0, count = _listOfLeftGameObjects.Length; i < count; i++)
			{
				_listOfLeftGameObjects[i].ChangeActive(i == indexToActive);
			}

			if (_subEvent != null && _subEvent.Type == SubeventType.NoobWeek)
            {
				// Day numbers are 1-based: milestone index 2 shows "3.".
				_dayLabel.text = $"{_milestoneIndex + 1}.";
            }
        }

        int GetIndexForIconBySubEventType(SubeventType type)
        {
			switch (type)
			{
				case SubeventType.NoobWeek:
					return 0;

				case SubeventType.SpendPremium:
					return 1;

				case SubeventType.SpendPremiumDaily:
					return 2;

				case SubeventType.TopupPremium:
					return 3;

				case SubeventType.TopupPremiumDaily:
					return 4;

				default:
					return -1;
			}
		}

        void SetupProgressInfoLabel()
        {
			if (_subEvent != null && _subEvent.Type == SubeventType.NoobWeek)
			{
				// NoobWeek rows show a day text formatted with the 1-based day, not a value ratio.
				_progressInfoLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_PROGRESS_NOOB_WEEK", _milestoneIndex + 1);
				return;
			}

			// For example "150/300". CurrentValue is 0 while progress is unknown.
			_progressInfoLabel.text = $"{CurrentValue}/{_requairedValue}";
		}

        void SetupRewards()
        {
            int currentParentIndex = 0;

            // Every slot is hidden first, so slots left over from a larger earlier reward do not
            // stay visible.
            for (int i = 0, count = _itemIconParents.Count; i < count; i++)
            {
                RectTransform parent = _itemIconParents[i];
                parent.gameObject.Deactivate();
            }

            SetupItemRewards(ref currentParentIndex);
        }

        void SetupItemRewards(ref int currentParentIndex)
        {
            if (_reward == null)
            {
                return;
            }

            // Items beyond the number of parent slots are dropped by the loop bound below.
            var items = _reward.GetAllItemsIncludingCurrencies(false);
            if (items == null ||
                items.Count <= 0)
            {
                return;
            }

            int maxParentsCount = _itemIconParents.Count;

            for (int i = 0, count = items.Count; i < count && currentParentIndex < maxParentsCount; i++)
            {
                IItemModel item = items[i];
                _itemIconParents[currentParentIndex].gameObject.Activate();

                QLItemIcon icon = GetIconBehaviour(currentParentIndex);
                // Non-gear entries such as currencies become a null Item, and clicking them does
                // nothing.
                GearItem gearItem = item as GearItem;
                icon.Set(new QLItemIcon.Config()
                {
                    Item = gearItem,
                    ColliderEnabled = true,
                    IconSize = 60,
                    OnItemSelected = (id) => { if (gearItem != null) { gearItem.ShowPopup(); } },
                    ElementsToRemove = IconsPool,
                });

                currentParentIndex++;
            }
        }

        void SetupClaimButton()
        {
            // Taken or missing rewards get no button at all. SetupClaimedButton shows the claimed
            // marker in its place.
            if (_reward == null || _reward.IsTaken)
            {
                _claimButton.gameObject.Deactivate();
                return;
            }
            _claimButton.gameObject.Activate();

            _claimButton.SetColor(IsCurrentButNotClaimable ? QLButtonColor.Yellow : QLButtonColor.Green);

            // A fresh event built on each call holds exactly one listener, chosen by the current
            // state.
            Button.ButtonClickedEvent callback = new Button.ButtonClickedEvent();
            if (!IsCurrentButNotClaimable)
            {
                callback.AddListener(OnClickClaimButton);
            }
            else
            {
                callback.AddListener(OnClickOpenBuyGemsPopup);
            }

			string textOnBtn = IsCurrentButNotClaimable ? Lexicon.GetByTextTag("I_SUBEVENT_PROGRESS_DESCRIPTION_TOPUP") : Lexicon.GetByTextTag("B_CLAIM");

			_claimButton.IsBlinkActive = IsCurrentButNotClaimable;
            _claimButton.SetDelegates(callback);
            // A top-up row that is current stays clickable so it can open the shop even though its
            // threshold is not reached.
            _claimButton.IsEnabled = CurrentValue >= _requairedValue || IsCurrentButNotClaimable;
            _claimButton.SetContentType(QLButtonContentType.Normal);

            _claimButton.UpdateContent(textOnBtn);
        }

        void SetupClaimedButton()
        {
            // The marker also needs the threshold met, so a taken reward still shows nothing while
            // progress reads below the required value.
            _fakeClaimedButton.gameObject.ChangeActive(_reward != null && _reward.IsTaken && CurrentValue >= _requairedValue);
        }

        /// <summary>
        /// These flags are passed both as the elements stripped from each icon and as the key for
        /// pooled icon lookup.
        /// </summary>
        public static QLItemIcon.RemovableElement IconsPool = QLItemIcon.RemovableElement.Enahance
                                                                | QLItemIcon.RemovableElement.Price
                                                                | QLItemIcon.RemovableElement.Selected
                                                                | QLItemIcon.RemovableElement.Level
                                                                | QLItemIcon.RemovableElement.New
                                                                | QLItemIcon.RemovableElement.Stats;

        QLItemIcon GetIconBehaviour(int index)
        {
            // Unity's overloaded null check also catches cached icons whose objects were
            // destroyed, so those are created again.
            if (_spawnedIcons.TryGetValue(index, out QLItemIcon itemIcon) && _spawnedIcons[index] != null)
            {
                return _spawnedIcons[index];
            }

            if (_itemIconParents.Count <= index)
            {
                Log.Message(MessageType.Warning, "too much rewards for one milestone slot in subevent of type: " + _subEvent.Type);
                return null;
            }

            // A global flag chooses whether the icon comes from the pool or is freshly created
            // under the slot.
            QLItemIcon qlItemIcon = GameMaster.Flags.IsUsingPoolingSystem? PoolsManagerBehaviour.GetIcon(IconsPool, _itemIconParents[index]) : ResourceLoader.CreateIcon(_itemIconParents[index]);
            if (qlItemIcon == null)
            {
                Log.Message(MessageType.Error, "Spawned icon doesnt have item icon behaviour.");
                return null;
            }

            _spawnedIcons[index] = qlItemIcon;
            return qlItemIcon;
        }

        public void OnClickClaimButton()
        {
			if (_isClaimButtonBlocked) return;

			if (_subEvent == null || _reward == null)
            {
                return;
            }

            // A full inventory stops the claim before any local state changes.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true))
            {
                return;
            }

            _reward.Claim();
            _reward.Show();

            // The reward, its data and the sub-event milestone are all marked taken right away,
            // before the server replies, so the row refreshes at once.
            _reward.Data.IsTaken = true;

            _subEvent.SetMilestoneAsTaken(_milestoneIndex);

            SetupClaimButton();
            SetupClaimedButton();
            
            // Lets the other rows refresh their progress and buttons, and then blocks claims on
            // every listening row.
            GameMaster.Events.Rise(GameEventType.EventMilestoneClaimed);
            GameMaster.Events.Rise(GameEventType.EventMilestoneClaimButtonEnabled, false);
            // The request sends the milestone as 1-based. Claims are enabled again once the
            // request callback runs.
            GameMaster.Network.SendRequest(new EventsGetRewardRequest(_subEvent.Type, _milestoneIndex + 1), (request) =>
            {
				GameMaster.Events.Rise(GameEventType.EventMilestoneClaimButtonEnabled, true);
			});
        }

		public void OnClickOpenBuyGemsPopup()
		{
			GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Gems, false);
		}
	}
}
