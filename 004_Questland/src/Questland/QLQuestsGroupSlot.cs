/*
 * A Unity UI slot that renders one quests group: its name, points, countdown, milestone reward
 * icons laid along a progress bar, optional background, NPC and item art, and, in list view, the
 * group's open quests. Setup is the single entry point that rebuilds everything, and
 * RefreshIfNeeded, the reward-claim callback and the inventory event all route back into it.
 * Per-frame Update only re-renders timers and state colours when the whole-second countdown or the
 * timed state changes. Reward icons, quest rows and popup icons are pooled and reused across Setup
 * calls, and reward layout and initial selection run one or two frames after Setup through delayed
 * jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
	public class QLQuestsGroupSlot : ExtendedMonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _labelName;

		[SerializeField]
		private TextMeshProUGUI _labelTimeToEnd;

		[SerializeField]
		private TextMeshProUGUI _labelPoints;

		[SerializeField]
		private TextMeshProUGUI _labelPointsText;

		[SerializeField]
		private QLProgressBar _progressBar;

		[SerializeField]
		private Transform _milestonesBadgeParent;

		[SerializeField]
		private RectTransform _rewardsTransform;

		[SerializeField]
		private RectTransform _rewardsHighlightedTransform;

		[SerializeField]
		private RawImage _backgroundImage;

		[SerializeField]
		protected Image _progressBarForeground;

		[SerializeField]
		private RawImage _npcImage;

		[SerializeField]
		private GameObject _itemDisplayParent;

		[SerializeField]
		private Image _detailsGraphics;

		[SerializeField]
		private Transform _questsParent;

		[SerializeField]
		private QLQuestsGroupDetailsSlot _detailSlotPrefab;

		[SerializeField]
		private GameObject _rewardsPopupRoot;

		[SerializeField]
		private GameObject[] _rewardsPopupParents;

		[SerializeField]
        private Image _pointsBg;

		[SerializeField]
        private Image _timerBg;


		[SerializeField]
		private QLQuestsGroupSlotSettings _normalQuestsSlotSettings;

		[SerializeField]
		private QLQuestsGroupSlotSettings _eventQuestsSlotSettings;

		[SerializeField]
		private QLQuestsGroupSlotSettings _championshipsSlotSettings;

		[SerializeField]
		private GameObject _cloudParent;

		[SerializeField]
		private TextMeshProUGUI _cloudText;

        [SerializeField, Header("Elements for Ended state")]
		protected GameObject _bgFaderImage;

		[SerializeField]
		private TextMeshProUGUI _hasEndedText;

		[SerializeField]
		private GameObject[] _disableOnEnd;


        [SerializeField, Header("Reward claiming")]
        private QLButtonLoader _claimRewardsBtn;

        [SerializeField]
        protected GameObject[] _disableOnRewardMode;

        [SerializeField]
		private TutorialElementBehaviour _claimRewardBtnTutorial;


		/// <summary>
		/// Raised from ChangeSelectedReward with the new index, which is -1 after a selection is
		/// cleared; the empty default handler lets Invoke run without a null check.
		/// </summary>
		public event EventHandler<SelectedRewardChangedEventArgs> OnSelectedRewardChanged = (x, y) => { };

		public QuestsGroup QuestsGroup { get; private set; }

		/// <summary>
		/// Pooled reward icons indexed by milestone position; entries past the current milestone
		/// count are kept but deactivated.
		/// </summary>
		private readonly List<QLQuestsGroupRewardBehaviour> _rewards = new List<QLQuestsGroupRewardBehaviour>();
		/// <summary>
		/// Index of the selected reward, or -1 when nothing is selected.
		/// </summary>
		private int _selectedRewardIndex = -1;
		
		private readonly List<QLQuestsGroupDetailsSlot> _spawnedQuests = new List<QLQuestsGroupDetailsSlot>();
		
		private QLBadge _milestonesBadge;

		private int _secondsTillEnd;
		private bool _isOnDetailsPanel;

		/// <summary>
		/// Hero score seen at the last full Setup; Setup and RefreshIfNeeded compare against it to
		/// skip rebuilds when nothing scored.
		/// </summary>
		private long _lastScore;

		private int _loadedBackgroundGraphicsID;
		private int _currentlyLoadingBackgroundGraphicsID;

		private int _loadedNpcGraphicsID;
		private int _currentlyLoadingNpcGraphicsID;

		private QLItemIcon _loadedItemIcon;
		private uint _loadedItemID;
		
		/// <summary>
		/// Popup icons cached per entry of _rewardsPopupParents, created lazily the first time a
		/// reward needs that position.
		/// </summary>
		private QLItemIcon[] _spawnedRewardsIcons;

		private HeroQuestsGroup _heroQuestsGroup;

		protected QLQuestsGroupSlotSettings _settings;



		/// <summary>
		/// Subscribes before the base awake runs so inventory changes reach OnGameEvent and trigger
		/// RefreshIfNeeded.
		/// </summary>
		protected override void CustomAwake()
		{
			ListenToEvents(GameEventType.HeroInventoryChanged);
			base.CustomAwake();
		}
		
		/// <summary>
		/// Exits early with a log when the group or its hero data is null. When group, hero group
		/// and score all match the last call, it returns without touching anything, so a different
		/// isOnDetailsPanel value passed in that case is ignored too.
		/// </summary>
		public virtual void Setup(QuestsGroup questsGroup, bool isOnDetailsPanel)
		{
			if (questsGroup == null)
			{
				QuestsGroups.LogError("QLQuestsGroupSlot Setup: QuestsGroup is null");
				return;
			}

			HeroQuestsGroup heroQuestsGroup = questsGroup.GetHeroQuestsGroup();
			if (heroQuestsGroup == null)
			{
				QuestsGroups.LogError("HeroQuestsGroup is null");
				return;
			}

			bool isDifferentGroupsForQuests = this.QuestsGroup != questsGroup;
			bool isDifferentHeroGroupsForQuests = _heroQuestsGroup != heroQuestsGroup;

			if (!isDifferentGroupsForQuests && !isDifferentHeroGroupsForQuests && _lastScore == heroQuestsGroup.GetTotalScore())
			{
				return;
			}

			_isOnDetailsPanel = isOnDetailsPanel;

			this.QuestsGroup = questsGroup;
			_heroQuestsGroup = heroQuestsGroup;

			// Settings must be chosen before anything below reads _settings, including milestone
			// templates and state colours.
			_settings = GetProperSettings();
			_pointsBg.sprite = _settings._pointsBgSpriteDefault;

			// The timer background only shows for timed groups that are not Normal, and only when
			// the field is assigned.
			if(_timerBg != null)
				_timerBg.gameObject.SetActive(questsGroup.GroupType != QuestsGroupType.Normal && questsGroup.IsTimed);

			HeroQuestsGroup heroMiniEvent = questsGroup.GetHeroQuestsGroup();
			long currentScore = heroMiniEvent.GetTotalScore();
			List<QuestsGroupMilestoneTier> milestones = questsGroup.Milestones;

			long lastMilestoneScore = questsGroup.GetPointsToLastMilestone();
			
			_lastScore = currentScore;

			// The points label shows the current score against the points of the last milestone,
			// both formatted as stat numbers.
			_labelPoints.text = Lexicon.GetByTextTag
			(
				_settings._currentPointsTextTag, 
				StringFormatter.StatNumber(currentScore, false),
				StringFormatter.StatNumber(lastMilestoneScore, false)
			);

			this.QuestsGroup = questsGroup;

			string eventName = questsGroup.Name;
			// In the editor the group ID is prefixed in brackets, for example "[12] Name", so
			// groups can be told apart while testing.
			if (Application.isEditor)
			{
				eventName = "[" + questsGroup.GroupID + "] " + eventName;
			}
			_labelName.text = eventName;

			SetupBadges(questsGroup, isOnDetailsPanel);
			
			if (_detailsGraphics != null)
			{
				_detailsGraphics.gameObject.SetActive(!isOnDetailsPanel);
			}
			
			// The description cloud only applies to Normal groups shown on the details panel, and
			// it hides when the description is null or empty.
			if (_cloudParent != null && _isOnDetailsPanel && questsGroup.GroupType == QuestsGroupType.Normal)
			{
				_cloudParent.gameObject.SetActive(!string.IsNullOrEmpty(questsGroup.Description));
				_cloudText.text = questsGroup.Description;
			}

			SetupMilestones(questsGroup, isOnDetailsPanel, milestones, heroMiniEvent);
			
			// Resetting the last state to Unknown guarantees the following UpdateData treats the
			// state as changed; it also passes force, so UpdateState runs either way.
			_groupLastState = GroupState.Unknown;
			LoadImages(questsGroup);
			UpdateData(true);

			// Quest rows are only listed in the list view; the details panel leaves them as they
			// are.
			if (!isOnDetailsPanel)
			{
				SpawnQuests();
			}

			var hasEnded = this.QuestsGroup.HasEnded;
			if (_bgFaderImage != null)
			{
				// The dark fader covers the slot in list view once the group has ended or has
				// claimable rewards, and it stays off on the details panel.
				_bgFaderImage.ChangeActive((hasEnded || _rewardsCanBeClaimed) && !isOnDetailsPanel);
			}

			if (_hasEndedText != null)
			{
				_hasEndedText.gameObject.ChangeActive(hasEnded);
			}

			for (int i = 0; i < _disableOnEnd.Length; ++i)
			{
				_disableOnEnd[i].ChangeActive(!hasEnded);
			}
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
					// Inventory changes only cause a rebuild when the hero score differs from the
					// one last rendered.
					RefreshIfNeeded(true);
					break;
			}

			base.OnGameEvent(gameEvent);
		}
		
		/// <summary>
		/// Championship takes priority over the group type, so a championship Event group gets the
		/// championship settings; anything that is not Event falls back to the normal settings.
		/// </summary>
		private QLQuestsGroupSlotSettings GetProperSettings()
		{
			if (this.QuestsGroup.IsChampionship)
			{
				return _championshipsSlotSettings;
			}
			
			if (this.QuestsGroup.GroupType == QuestsGroupType.Event)
			{
				return _eventQuestsSlotSettings;
			}
			
			return _normalQuestsSlotSettings;
		}
		
		/// <summary>
		/// The badge is created only once. Its delegates capture the questsGroup given on that
		/// first call, and later calls only Refresh it. The exclamation delegate is only attached
		/// when the first setup happens in list view.
		/// </summary>
		private void SetupBadges(QuestsGroup questsGroup, bool isOnDetailsPanel)
		{
			if (_milestonesBadge == null)
			{
				QLBadge.Config config = new QLBadge.Config
				{
				    Parent = _milestonesBadgeParent,
				    Events = new HashSet<GameEventType> {GameEventType.HeroStatsChanged, GameEventType.HeroInventoryChanged, GameEventType.QuestEventSeen, GameEventType.QuestsGroupRewardClaimed},
				    DoneDelegate = () => { return BadgeActions.QuestQuestsGroupDelegate(questsGroup); }
				};
				if (!isOnDetailsPanel)
				{
					config.ExclemationDelegate = () => { return BadgeActions.QuestsGroupExclamationDelegate(questsGroup); };
				}
				
				_milestonesBadge = QLBadge.CreateBadge(config);
			}
			else
			{
				_milestonesBadge.Refresh();
			}
		}
		
		/// <summary>
		/// Does nothing when there are no milestones, leaving the previous reward icons as they
		/// were.
		/// </summary>
		private void SetupMilestones(QuestsGroup questsGroup, bool isOnDetailsPanel, List<QuestsGroupMilestoneTier> milestones, HeroQuestsGroup heroMiniEvent)
		{
			if (milestones != null && milestones.Count > 0)
			{
				// Null milestones count as 0 here. This maximum is the score that maps to the far
				// end of the bar in CalculateRewardsPositions.
				long lastMilestoneScore = milestones.Max(x => x == null ? 0 : x.RequiredPoints);

				// With 4 milestones maxWidth is 0.5, so reward i receives 0.5 * i (0, 0.5, 1.0,
				// 1.5) as its position argument in Setup.
				float maxWidth = (2f / milestones.Count);
				// Reset here, then OR-ed across all milestones below, so it ends true if any
				// milestone can be claimed but is not yet claimed.
				_rewardsCanBeClaimed = false;
				for (int i = 0; i < milestones.Count; ++i)
				{
					if (i >= _rewards.Count)
					{
						// The pool grows only when this milestone index has no icon yet; the new
						// icon takes the rewards container's layer.
						var __reward = UnityEngine.Object.Instantiate(_settings._rewardTemplate, Vector3.zero, Quaternion.identity, _rewardsTransform);
						__reward.transform.SetLayer(_rewardsTransform.gameObject.layer);
						_rewards.Add(__reward);
					}

					var milestone = milestones[i];

					var milestoneRewards = milestone.Rewards;

					// A milestone without rewards is skipped, so its pooled icon keeps whatever
					// setup and active state it had before.
					if (milestoneRewards == null || milestoneRewards.Count < 1)
					{
						GLog.Error("No rewards found for milestone", "Group: ", questsGroup.GroupID, " Milestone index: " + milestone.Index);
						continue;
					}

					var qlReward = _rewards[i];

					// Copied into a local so each lambda captures its own index instead of the
					// shared loop variable.
					var rewardId = i;
					qlReward.Setup(
						milestoneRewards[0],
						milestone.IsClaimed(heroMiniEvent),
						milestone.CanBeClaimed(heroMiniEvent),
						maxWidth * i,
						_settings._selectedRewardsMarker,
						() => { ClaimReward(rewardId); },
						milestone.CustomGraphicsId);

					qlReward.MilestonesTarget = milestone.RequiredPoints;
					qlReward.gameObject.Activate();

					qlReward.MilestoneTier = milestone;
					qlReward.SetupTutorialElement(questsGroup.GroupID, i);
					qlReward.OnRewardSelected = () =>
					{
						// The Unity null check stops a callback that arrives after the slot is
						// destroyed.
						if (this != null)
						{
							ChangeSelectedReward(rewardId, false);
						}
					};

					_rewardsCanBeClaimed = (milestone.CanBeClaimed() && !milestone.IsClaimed()) || _rewardsCanBeClaimed;
					// Rewards the hero can claim are moved under the highlighted container; all
					// others go back under the normal rewards container.
					if (milestone.CanBeClaimed(heroMiniEvent))
					{
						_rewards[i].transform.SetParent(_rewardsHighlightedTransform, false);
					}
					else
					{
						_rewards[i].transform.SetParent(_rewardsTransform);
					}
				}

				// Reward mode is only used in list view; on the details panel the claim button can
				// still show, but the fader and disable list stay inactive.
				_isRewardModeOn = _rewardsCanBeClaimed && !isOnDetailsPanel;
				ClaimRewardMode(_isRewardModeOn);

				// Positioning waits two frames, and CalculateRewardsPositions gives up while the
				// rewards rect has no positive width. Only the first milestones.Count icons are
				// laid out.
				GameMaster.Jobs.AddJob(
					Job.CreateDelayedFrames(2,
						() =>
						{
							if (this != null && _rewards != null)
							{
								SetProperRewardsPositions(_rewards.Take(milestones.Count).ToArray(), lastMilestoneScore);
							}
						},
						this));

				// Hides pooled icons left over from a group that had more milestones.
				for (int i = milestones.Count; i < _rewards.Count; ++i)
				{
					if (i < _rewards.Count)
					{
						_rewards[i].gameObject.Deactivate();
					}
				}

				// One frame later the details panel selects the first unclaimed milestone; when
				// every milestone is claimed this falls back to index 0.
				GameMaster.Jobs.AddJob(
					Job.CreateDelayedFrames(1,
						() =>
						{
							if (this == null)
							{
								return;
							}

							int lastMilestoneToClaim = 0;
							if (heroMiniEvent != null)
							{
								lastMilestoneToClaim = GetLastMilestoneToClaim(heroMiniEvent, milestones);
							}

							if (isOnDetailsPanel)
							{
								ChangeSelectedReward(lastMilestoneToClaim, true);
							}
						},
						this));
			}
		}
		
		/// <summary>
		/// Timers are the only per-frame data; force makes UpdateState apply colours even when the
		/// state did not change.
		/// </summary>
		private void UpdateData(bool force = false)
		{
			if (this.QuestsGroup == null)
			{
				return;
			}

			UpdateTimers(force);
		}
		
		/// <summary>
		/// Syncs pooled quest rows with the quests to show. Championships and ended groups show
		/// none, so every active row is hidden.
		/// </summary>
		private void SpawnQuests()
		{
			if (this.QuestsGroup == null)
			{
				GLog.Warning("_questsGroup is null");
				return;
			}

			var quests = this.QuestsGroup.Quests;
			if (quests == null)
			{
				GLog.Warning("quest group quests are null");
				return;
			}

			QuestsGroupQuest[] orderedQuests;
			if (this.QuestsGroup.IsChampionship || this.QuestsGroup.HasEnded)
			{
				orderedQuests = new QuestsGroupQuest[0];
			}
			else
			{
				// Drops quests without hero data and quests whose done limit is reached. A
				// DoneLimit of 0 means no limit, so such a quest always stays; with DoneLimit 3
				// and CompletedTimes 3 it is dropped.
				orderedQuests = quests.Where(x =>
				{
					if (x.HeroQuestsGroup == null || x.HeroQuestsGroupQuest == null)
					{
						return false;
					}

					var doneLimit = x.DoneLimit;
					var completedTimes = x.HeroQuestsGroupQuest.CompletedTimes;
					var result = doneLimit > 0 && completedTimes >= doneLimit;
					return !result;
				}).OrderBy(x => x.DoneLimit > 0 &&
				                (x.DoneLimit <= x.HeroQuestsGroupQuest.CompletedTimes)).ToArray();
			}

			// Hides active rows whose quest is no longer in the list; inactive rows are skipped
			// because they are already free.
			foreach (var spawnedSlot in _spawnedQuests)
			{
				if (spawnedSlot.gameObject.activeSelf == false)
				{
					continue;
				}

				if (!orderedQuests.Any(x => spawnedSlot.EventQuest != null && spawnedSlot.EventQuest.QuestID == x.QuestID))
				{
					spawnedSlot.gameObject.SetActive(false);
				}
			}

			foreach (var questLocal in orderedQuests)
			{
				// Reuse order: the row that already shows this quest ID, then any inactive row
				// (including those just hidden above), and only then a new instance added to the
				// pool.
				QLQuestsGroupDetailsSlot questGroupDetailsSlot = _spawnedQuests.FirstOrDefault(x => x.EventQuest != null && x.EventQuest.QuestID == questLocal.QuestID);
				if (questGroupDetailsSlot == null)
				{
					var freeSlot = _spawnedQuests.FirstOrDefault(x => !x.gameObject.activeSelf);
					if (freeSlot != null)
					{
						questGroupDetailsSlot = freeSlot;
					}
					else
					{
						questGroupDetailsSlot = Instantiate(_detailSlotPrefab, _questsParent, false);
						_spawnedQuests.Add(questGroupDetailsSlot);
					}
				}

				questGroupDetailsSlot.Setup(questLocal);
				questGroupDetailsSlot.gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// The time label hides for untimed groups and while reward mode covers the slot.
		/// </summary>
		private void UpdateTimers(bool force)
		{
			int duration;
			bool isNearEnd;

			var currentState = GetCurrentState(out duration, out isNearEnd);
			_labelTimeToEnd.gameObject.SetActive(this.QuestsGroup.IsTimed && !_isRewardModeOn);

			if (currentState != GroupState.NotTimed)
			{
				UpdateTimersInternal(duration, isNearEnd);
			}

			// State-dependent colours and sprites are only reapplied on a state change or when
			// forced, not every second.
			if (currentState != _groupLastState || force)
			{
				UpdateState(isNearEnd);
			}

			// Stored after the comparison so Update can detect the next transition.
			_groupLastState = currentState;
		}
		
		/// <summary>
		/// The timer colour follows the same priority as UpdateState: ended first, then near end,
		/// otherwise normal.
		/// </summary>
		private void UpdateTimersInternal(int duration, bool isNearEnd)
		{
			Color color = _settings._timerNormalColor;
			if (this.QuestsGroup.HasEnded)
			{
				color = _isOnDetailsPanel ? _settings._timerEndedDetailsColor : _settings._timerEndedColor;
			}
			else if (isNearEnd)
			{
				color = _settings._timerEndsColor;
			}

			// Cached so Update can tell when the whole-second countdown has moved and a redraw is
			// needed.
			_secondsTillEnd = (int) this.QuestsGroup.SecondsTillEnd;

			// The claim countdown is only read once the end time has passed; before that it stays
			// 0, which keeps the leave check below from firing.
			int secondsTillClaimEnd = 0;
			if (_secondsTillEnd < 0)
			{
				secondsTillClaimEnd = (int)(this.QuestsGroup.SecondsTillDisplayToEnds);
			}

			// An ended group counts down to the claim deadline; a running group counts down to its
			// end.
			if (this.QuestsGroup.HasEnded)
			{
				_labelTimeToEnd.text = Lexicon.GetByTextTag("I_QG_CLAIM_DUE", 
					QLTextIconGetter.GetIconString(QLTextIconType.Timer, color),
					StringFormatter.TimeWithSymbols(secondsTillClaimEnd));
			}
			else
			{
				_labelTimeToEnd.text = Lexicon.GetByTextTag("I_QG_ENDS_TIMER", 
					QLTextIconGetter.GetIconString(QLTextIconType.Timer, color),
					StringFormatter.TimeWithSymbols(_secondsTillEnd));
			}

			// Only runs for timed groups whose claim window has also passed. Because Update
			// redraws every second, this branch runs on each redraw while the condition holds.
			if (duration > 0 && secondsTillClaimEnd < 0)
			{
				// If player is in Quest Event and is viewing claiming panel and time for claiming is ended go back to Quests panel
				if (GameMaster.Switcher.GetCurrentPanel() != null && GameMaster.Switcher.GetCurrentPanel() is QLQuestEventDetailsPanel)
				{
					GameMaster.Switcher.ShowQuestsScreen();
					PopupManager.Instance.CloseAllPopups();
					AlertManager.Instance.ShowAlert("I_QG_CLAIM_ENDED");
				}
				else
				{
					GameMaster.Events.Rise(GameEventType.QuestEventEnded);
				}
			}
		}
		
		/// <summary>
		/// Last state rendered by UpdateState; Unknown forces the next comparison to count as a
		/// change.
		/// </summary>
		private GroupState _groupLastState = GroupState.Unknown;
		
		/// <summary>
		/// True when at least one milestone can be claimed and is unclaimed; set in SetupMilestones
		/// and read by the claim button, the fader and OnClickClaimAvailable.
		/// </summary>
		protected bool _rewardsCanBeClaimed;

		protected bool _isRewardModeOn;

		/// <summary>
		/// Overload for Update, which only needs the state and discards duration and near-end.
		/// </summary>
		private GroupState GetCurrentState()
		{
			int duration;
			bool untilTheEnd;

			return GetCurrentState(out duration, out untilTheEnd);
		}
		
		/// <summary>
		/// Untimed groups return NotTimed with duration 0. Timed groups report their full length
		/// from start to end timestamp. Ended wins over Ending, and isNearEnd stays false once the
		/// group has ended.
		/// </summary>
		private GroupState GetCurrentState(out int duration, out bool isNearEnd)
		{
			duration = 0;
			isNearEnd = false;

			if (!this.QuestsGroup.IsTimed)
			{
				return GroupState.NotTimed;
			}

			duration = (int)(this.QuestsGroup.EndTimestamp - this.QuestsGroup.StartTimestamp);
			if (this.QuestsGroup.HasEnded)
			{
				return GroupState.Ended;
			}

			isNearEnd = this.QuestsGroup.IsNearEnd;
			return isNearEnd ? GroupState.Ending : GroupState.InProgress;
		}
		
		/// <summary>
		/// Starts from the settings defaults, then overrides everything for ended groups. For
		/// groups near their end only the timer colour and timer background change.
		/// </summary>
		private void UpdateState(bool isNearEnd)
		{
			Color timerColor = _settings._timerNormalColor;
			Sprite timerBackground = _settings._timerBgSpriteDefault;
			Sprite pointsBackground = _settings._pointsBgSpriteDefault;
			Color pointsColor = _settings._pointNormalColor;
			Color totalPointsColor = _settings._totalPointsColor;
			Sprite progressBarSprite = _settings._progressBarForeground;
			Color backgroundColor = Color.white;
			Sprite detailsSprite = _settings._detailsIconSprite;

			if (this.QuestsGroup.HasEnded)
			{
				timerColor = _isOnDetailsPanel ? _settings._timerEndedDetailsColor : _settings._timerEndedColor;
				timerBackground = _settings._timerBgSpriteEnded;
				pointsBackground = _settings._pointsBgSpriteEnded;
				pointsColor = _settings._pointsEndedColor;
				totalPointsColor = _settings._totalPointsEndedColor;
				progressBarSprite = _settings._progressBarEndedForeground;
				backgroundColor = _settings._eventEndedBackgroundColor;
				detailsSprite = _settings._detailsEndedIconSprite;
			}
			else if (isNearEnd)
			{
				timerColor = _settings._timerEndsColor;
				timerBackground = _settings._timerBgSpriteEnding;
			}

			if (_timerBg != null)
			{
				_timerBg.sprite = timerBackground;
			}

			_labelPoints.color = pointsColor;
			_pointsBg.sprite = pointsBackground;
			_labelPointsText.color = totalPointsColor;
			_progressBarForeground.sprite = progressBarSprite;
			_backgroundImage.color = backgroundColor;
			// The NPC art is tinted with the same colour as the background, so both dim together
			// when the group ends.
			_npcImage.color = backgroundColor;

			_labelTimeToEnd.color = timerColor;

			// Championship slots keep their details sprite unchanged.
			if (!this.QuestsGroup.IsChampionship)
			{
				_detailsGraphics.sprite = detailsSprite;
			}
		}
		
		/// <summary>
		/// Returns true only when the hero score changed and the slot was rebuilt for the panel it
		/// was last set up for; a missing group or hero data returns false.
		/// </summary>
		public bool RefreshIfNeeded(bool force = false)
		{
			if (this.QuestsGroup == null)
			{
				return false;
			}

			HeroQuestsGroup heroQuestsGroup = this.QuestsGroup.GetHeroQuestsGroup();
			if (heroQuestsGroup == null)
			{
				return false;
			}
			
			long currentScore = heroQuestsGroup.GetTotalScore();
			if (_lastScore == currentScore)
			{
				return false;
			}

			// The slot is rebuilt for the panel it was set up for.
			Setup(this.QuestsGroup, _isOnDetailsPanel);

			return true;
		}
		
		/// <summary>
		/// Rebuilds with the stored panel flag after a claim; Setup itself still skips when the
		/// score is unchanged.
		/// </summary>
		private void Refresh()
		{
			if (this.QuestsGroup == null)
			{
				return;
			}

			Setup(this.QuestsGroup, _isOnDetailsPanel);
		}
		
		/// <summary>
		/// Deselects the old icon on the details panel, hides the popup, then applies the new
		/// selection. In list view, tapping the selected reward again clears the selection and
		/// returns without raising the event.
		/// </summary>
		private void ChangeSelectedReward(int newRewardId, bool onEnter)
		{
			if (_isOnDetailsPanel && _selectedRewardIndex >= 0 && _rewards.Count > _selectedRewardIndex)
			{
				_rewards[_selectedRewardIndex].OnDeselected();
			}
			
			_rewardsPopupRoot.gameObject.SetActive(false);

			if (_selectedRewardIndex == newRewardId && !_isOnDetailsPanel)
			{
				_selectedRewardIndex = -1;
				return;
			}

			// A tap first tries to claim. If the claim goes through, the recursive call with -1
			// clears the selection and raises the event with -1, so the outer event is skipped.
			// Selection made by the delayed job passes onEnter true and never claims.
			_selectedRewardIndex = newRewardId;
			if (_selectedRewardIndex >= 0 && _rewards.Count > _selectedRewardIndex)
			{
				if (!onEnter)
				{
					// If the reward was tapped
					// claim it automatically
					if (ClaimReward(_selectedRewardIndex))
					{
						// If reward was claimed remove selection
						ChangeSelectedReward(-1, false);
						return;
					}

				}

				// The details panel highlights the icon in place, while list view opens the shared
				// rewards popup over it.
				if (_isOnDetailsPanel)
				{
					_rewards[_selectedRewardIndex].OnSelected();
				}
				else
				{
					ShowRewardsPopup(_selectedRewardIndex);
				}
			}

			// Raised for any index, even one outside _rewards, which selects nothing.
			OnSelectedRewardChanged.Invoke(this, new SelectedRewardChangedEventArgs(newRewardId));
		}

		/// <summary>
		/// Moves the single popup root under the chosen icon and fills one pooled item icon per
		/// popup parent. Rewards beyond the number of popup parents are not shown.
		/// </summary>
		private void ShowRewardsPopup(int selectedRewardIndex)
		{
			if (_rewards.Count <= _selectedRewardIndex)
			{
				return;
			}

			QLQuestsGroupRewardBehaviour rewardBehaviour = _rewards[selectedRewardIndex];
			if (rewardBehaviour.MilestoneTier == null)
			{
				GLog.Warning("Selected reward milestone tier is null");
				return;
			}

			RectTransform rewardsPopupRootTransform = (RectTransform) _rewardsPopupRoot.transform;
			rewardsPopupRootTransform.SetParent(rewardBehaviour.RewardsPopupParent, false);
			rewardsPopupRootTransform.anchoredPosition = Vector2.zero;

			if (_spawnedRewardsIcons == null)
			{
				_spawnedRewardsIcons = new QLItemIcon[_rewardsPopupParents.Length];
			}

			var rewards = rewardBehaviour.MilestoneTier.Rewards;
			for (int i = 0; i < rewards.Count; i++)
			{
				if (_rewardsPopupParents.Length <= i)
				{
					break;
				}

				GameObject rewardsPopupParent = _rewardsPopupParents[i];
				QLItemIcon itemIcon = _spawnedRewardsIcons[i];

				var reward = rewards[i];
				// Null rewards or template 0 leave their position empty, and the parent is only
				// hidden when an icon already exists there.
				if (reward == null || reward.TemplateId == 0)
				{
					if (itemIcon != null)
					{
						rewardsPopupParent.SetActive(false);
						itemIcon.gameObject.SetActive(false);
					}

					continue;
				}

				if (itemIcon == null)
				{
					itemIcon = ResourceLoader.CreateIconOptimizedRewardInfo(rewardsPopupParent.transform);
					_spawnedRewardsIcons[i] = itemIcon;
				}

				itemIcon.gameObject.SetActive(true);
				
				GearItem item = GearItem.CreateItem(reward.TemplateId, reward.Amount);
				itemIcon.Set(new QLItemIcon.Config
				{
					Item = item,
					OnItemSelected = (long x) =>
					{
						if (item != null)
						{
							item.OnRewardTap(reward.Amount);
						}
					},
					IconSize = 40,
					ForceAmountFontSize = 12,
					ShowLevel = false
				});

				rewardsPopupParent.SetActive(true);
			}

			// Deactivate unused rewards popup graphics
			for (int i = rewards.Count; i < _rewardsPopupParents.Length; i++)
			{
				_rewardsPopupParents[i].SetActive(false);
			}

			_rewardsPopupRoot.SetActive(true);
		}
		
		/// <summary>
		/// Returns true once the claim request is sent, before it completes. It returns false for a
		/// destroyed slot, a missing group, milestones or hero data, an out-of-range index, or a
		/// milestone the hero cannot claim yet.
		/// </summary>
		private bool ClaimReward(int rewardId)
		{
			if (this == null || this.QuestsGroup == null)
			{
				return false;
			}
			GLog.Info("ClaimReward, rewardId: " + rewardId);
            
			var milestones = this.QuestsGroup.Milestones;
			if (milestones == null)
			{
				return false;
			}

			if (rewardId < 0 || rewardId >= milestones.Count)
			{
				return false;
			}

			var milestone = milestones[rewardId];
			
			HeroQuestsGroup heroQuestsGroup = this.QuestsGroup.GetHeroQuestsGroup();
			if (heroQuestsGroup == null)
			{
				return false;
			}
			
			if (!milestone.CanBeClaimed(heroQuestsGroup))
			{
				return false;
			}
			
			milestone.ClaimReward(
				() =>
				{
					if (this != null)
					{
						Refresh();
						GameMaster.Events.Rise(GameEventType.QuestsGroupRewardClaimed);
					}
				}, 
				milestone.GenerateReward());
			return true;
		}
		
		/// <summary>
		/// Returns the first unclaimed milestone index, for example 2 when only 0 and 1 are
		/// claimed, and 0 when all are claimed.
		/// </summary>
		private int GetLastMilestoneToClaim(HeroQuestsGroup heroMiniEvent, List<QuestsGroupMilestoneTier> milestones)
		{
			for (int i = 0; i < milestones.Count; ++i)
			{
				var milestone = milestones[i];
				if (!milestone.IsClaimed(heroMiniEvent))
				{
					return i;
				}
			}

			return 0;
		}
		
		/// <summary>
		/// Icons are only moved when positions could be computed; each one sits at its PosX on a
		/// fixed vertical offset of 4.1, and the bar is then filled to match.
		/// </summary>
		private void SetProperRewardsPositions(QLQuestsGroupRewardBehaviour[] rewards, long lastMilestoneScore)
		{
			if (!CalculateRewardsPositions(rewards, lastMilestoneScore))
			{
				return;
			}

			for (int i = 0; i < rewards.Length; ++i)
			{
				QLQuestsGroupRewardBehaviour rewardBehaviour = rewards[i];
				RectTransform rectTransform = (RectTransform)rewardBehaviour.gameObject.transform;
				rectTransform.anchoredPosition = new Vector2(rewardBehaviour.PosX, 4.1f);
			}

			SetProgressBarValue(rewards, lastMilestoneScore);
		}
		
		/// <summary>
		/// The bar is filled piecewise between icon positions, not linearly by score. Example:
		/// targets 100 at PosX 50 and 300 at PosX 250, width 300, score 200 gives progress
		/// (200-100)/(300-100)=0.5, bar X 50+0.5*200=150, value 150/300=0.5.
		/// </summary>
		private void SetProgressBarValue(QLQuestsGroupRewardBehaviour[] rewards, long lastMilestoneScore)
		{
			HeroQuestsGroup heroQuestsGroup = this.QuestsGroup != null ? this.QuestsGroup.GetHeroQuestsGroup() : null;
			long currentScore = heroQuestsGroup == null ? 0 : heroQuestsGroup.GetTotalScore();

			float progressBarValue;
			// A score of 0 gives an empty bar, and any score at or above the last milestone gives
			// a full one.
			if (currentScore == 0)
			{
				progressBarValue = 0;
			}
			else if (currentScore >= lastMilestoneScore)
			{
				progressBarValue = 1;
			}
			else
			{
				int index = 0;
				QLQuestsGroupRewardBehaviour reward = null;
				// Finds the first icon whose target is still above the score; that icon ends the
				// segment the score falls in.
				for (int i = 0; i < rewards.Length; ++i)
				{
					QLQuestsGroupRewardBehaviour behaviour = rewards[i];
					if (behaviour.MilestonesTarget > currentScore)
					{
						index = i;
						reward = behaviour;
						break;
					}
				}

				if (reward == null)
				{
					reward = rewards.LastOrDefault();
					if (reward == null)
					{
						GLog.Warning("Could not get new reward for Quest Event progress bar");
						return;
					}
				}

				long prevRewardPoints = 0;
				float prevRewardPosX = 0;
				// For the first segment the start is score 0 at X 0.
				if (index > 0)
				{
					prevRewardPoints = rewards[index - 1].MilestonesTarget;
					prevRewardPosX = rewards[index - 1].PosX;
				}

				float progress = Mathf.Clamp01((float)(currentScore - prevRewardPoints) / (reward.MilestonesTarget - prevRewardPoints));

				float curRewardPosX = reward.PosX;
				float deltaX = curRewardPosX - prevRewardPosX;

				float progressBarXPos = deltaX * progress;
				float barValue = prevRewardPosX + progressBarXPos;

				float barWidth = _rewardsTransform.rect.width;
				progressBarValue = barValue / barWidth;
			}

			_progressBar.Value = progressBarValue;
		}
		
		/// <summary>
		/// Spreads icons across the rewards rect in proportion to their targets, then enforces
		/// _rewardsPadding between neighbours. Returns false while the rect width is not positive.
		/// Example: width 300, padding 40, left offset 10, targets 100, 290, 300 of 300 gives 10,
		/// 260, 300.
		/// </summary>
		private bool CalculateRewardsPositions(QLQuestsGroupRewardBehaviour[] icons, long lastMilestoneScore)
		{
			float groupWidth = _rewardsTransform.rect.width;
			if (groupWidth <= 0)
			{
				GLog.Info("Could not CalculateRewardsPositions: _rewardsTransform.rect.width < 0");
				return false;
			}

			// Calculate base PosX for each milestone
			for (int i = 0; i < icons.Length; ++i)
			{
				var milestone = icons[i];
				var percentage = Mathf.Clamp01(((float) milestone.MilestonesTarget / lastMilestoneScore));
				milestone.PosX = groupWidth * percentage;
			}

			// Do left limit
			{
				// Left-to-right pass: the first icon is pinned to the left offset, and each later
				// icon is pushed right until it sits at least the padding after the one before it.
				QLQuestsGroupRewardBehaviour rewardBehaviourPrev = null;
				for (int i = 0; i < icons.Length; ++i)
				{
					var rewardBehaviour = icons[i];
					if (rewardBehaviourPrev != null)
					{
						float posDelta = (rewardBehaviour.PosX - rewardBehaviourPrev.PosX);
						if (posDelta < _settings._rewardsPadding)
						{
							var offset = posDelta - _settings._rewardsPadding;
							rewardBehaviour.PosX += -offset;
						}
					}
					else
					{
						rewardBehaviour.PosX = _settings._rewardsOffsetLeft;
					}

					rewardBehaviourPrev = rewardBehaviour;
				}
			}

			// Do right limit
			{
				// Right-to-left pass: the last icon is clamped to the width, and each earlier icon
				// is pulled left to keep the padding before its neighbour, stopping at 0.
				bool wasForced = false;
				QLQuestsGroupRewardBehaviour rewardBehaviourNext = null;
				for (int i = icons.Length - 1; i >= 0; --i)
				{
					var rewardBehaviour = icons[i];
					if (rewardBehaviourNext != null)
					{
						float posDelta = (rewardBehaviour.PosX - rewardBehaviourNext.PosX);
						if ((-posDelta) < _settings._rewardsPadding)
						{
							var offset = posDelta + _settings._rewardsPadding;
							rewardBehaviour.PosX += -offset;

							// If we got beyond left wall
							if (rewardBehaviour.PosX < 0)
							{
								wasForced = true;
								rewardBehaviour.PosX = 0;
							}
						}
					}
					else if (rewardBehaviour.PosX > groupWidth)
					{
						rewardBehaviour.PosX = groupWidth;
					}

					rewardBehaviourNext = rewardBehaviour;
				}

				// We forced stuff...
				if (wasForced)
				{
					int maxIcons = (int) Math.Floor((groupWidth / _settings._rewardsPadding));
					GLog.Info("Max icons: " + maxIcons);

					GLog.Warning("Could not fit all the rewards in Quests Group Slot!", "Group id: ", this.QuestsGroup.GroupID);
				}
			}

			return true;
		}
		
		/// <summary>
		/// Calls to this method are compiled only when the named symbol is defined.
		/// </summary>
		[System.Diagnostics.Conditional("_NEVER_DEFINED_")]
		private void LogDebug(string text)
		{
		}

		/// <summary>
		/// A null group passes ID 0, which hides both images. The setter lambdas are needed because
		/// LoadImage receives the loaded IDs by value.
		/// </summary>
		private void LoadImages(QuestsGroup group)
		{
			LoadImage(group == null ? 0 : group.BackgroundGraphicID, _backgroundImage, _loadedBackgroundGraphicsID, (i) => { _loadedBackgroundGraphicsID = i; });
			LoadImage(group == null ? 0 : group.NPCGraphicID, _npcImage, _loadedNpcGraphicsID, (i) => { _loadedNpcGraphicsID = i; });
			LoadDisplayItemIcon(group);
		}
		
		/// <summary>
		/// ID 0 hides the image. An ID that is already loaded just re-enables it. Any other ID
		/// loads asynchronously, and the image keeps its current state until the texture arrives.
		/// </summary>
		private void LoadImage(int graphicsID, RawImage targetImage, int loadedGraphicsID, Action<int> setLoadedGraphicsId)
		{
			if (graphicsID == 0)
			{
				targetImage.enabled = false;
				return;
			}

			if (loadedGraphicsID == graphicsID)
			{
				// No need to reload!
				targetImage.enabled = true;
				return;
			}
	
			GameMaster.Resources.GetAssetBundle(graphicsID,
				(resource, onFinish) =>
				{
					// onFinish is called on every path, including when the slot was destroyed
					// before the bundle arrived.
					if (this == null || this.Destroyed())
					{
						onFinish();
						return;
					}

					// The loaded ID is only recorded on success, so a failed load is tried again
					// by the next Setup.
					if (resource != null && resource.Texture)
					{
						setLoadedGraphicsId(graphicsID);
						targetImage.texture = resource.Texture;
						targetImage.enabled = true;
						targetImage.SetNativeSize();
					}

					onFinish();
				});
		}
		
		/// <summary>
		/// Shows the group's display item as a tappable icon at size 90. ID 0 hides it, the same ID
		/// reuses it, and a new ID destroys the old icon and creates a new one.
		/// </summary>
		private void LoadDisplayItemIcon(QuestsGroup group)
		{
			if (_itemDisplayParent == null || group == null)
			{
				return;
			}

			var itemId = group.ItemToDisplayTemplateID;
			if (itemId == 0)
			{
				if (_loadedItemIcon != null)
				{
					_loadedItemIcon.gameObject.SetActive(false);
				}

				return;
			}

			if (_loadedItemIcon != null)
			{
				if (_loadedItemID == itemId)
				{
					_loadedItemIcon.gameObject.SetActive(true);
					return;
				}
			}

			_loadedItemID = itemId;

			if (_loadedItemIcon != null)
			{
				Destroy(_loadedItemIcon.gameObject);
			}

			_loadedItemIcon = ResourceLoader.CreateIconOptimized(_itemDisplayParent.transform);
			_loadedItemIcon.gameObject.SetActive(true);

			GearItem item = GearItem.CreateItem(itemId);
			_loadedItemIcon.Set(new QLItemIcon.Config
			{
				Item = item,
				IconSize = 90,
				OnItemSelected = (long id) =>
				{
					if (item != null)
					{
						item.ShowPopup();
					}
				}
			});
		}
		
		public void RefreshBadge()
		{
			if (_milestonesBadge != null && this.QuestsGroup != null)
			{
				_milestonesBadge.Refresh();
			}
		}
		
		/// <summary>
		/// Redraws only when the whole-second countdown or the timed state changes, not every
		/// frame.
		/// </summary>
		public void Update()
		{
			if (this.QuestsGroup == null)
			{
				return;
			}

			var secondsTillEnd = (int)this.QuestsGroup.SecondsTillEnd;
			var currentState = GetCurrentState();
			if (_secondsTillEnd != secondsTillEnd || currentState != _groupLastState)
			{
				UpdateData();
			}
		}
		
		/// <summary>
		/// Opens the details panel only from the list slot, since the details panel already shows
		/// this group.
		/// </summary>
		public void ShowGroupDetails()
		{
			if (!_isOnDetailsPanel)
			{
				GameMaster.Switcher.ShowQuestsGroupDetailsPanel(this.QuestsGroup);
			}
		}
		
		public void EnqueueDialog()
		{
			this.QuestsGroup.EnqueueToShowNextTime();
		}

		#region Claim Reward Mode

		/// <summary>
		/// The claim button follows the claimable flag in both views, while the fader and the
		/// disable list follow the mode flag.
		/// </summary>
		private void ClaimRewardMode(bool isModeActive)
        {
            if (_claimRewardBtnTutorial != null)
            {
                _claimRewardBtnTutorial.UserData = this.QuestsGroup.GroupID;
            }

			_claimRewardsBtn.gameObject.ChangeActive(_rewardsCanBeClaimed);
            _bgFaderImage.gameObject.ChangeActive(isModeActive);
            if (_disableOnRewardMode == null || _disableOnRewardMode.Length == 0)
                return;

            for (int i = 0; i < _disableOnRewardMode.Length; i++)
            {
                _disableOnRewardMode[i].ChangeActive(!isModeActive);
            }
        }

        /// <summary>
        /// Claims only the first claimable, unclaimed milestone per click; the rebuild after that
        /// claim recomputes the flag for the rest.
        /// </summary>
        public void OnClickClaimAvailable()
        {
            var milestones = this.QuestsGroup.Milestones;
            if (milestones != null && _rewardsCanBeClaimed)
            {
                for (int i = 0; i < milestones.Count; i++)
                {
                    QuestsGroupMilestoneTier questsGroup = milestones[i];
                    if (questsGroup != null && questsGroup.CanBeClaimed() && !questsGroup.IsClaimed())
                    {
                        GLog.Info("Used Claim button for getting the reward, id: " + i);
                        ClaimReward(i);
                        return;
                    }
                }
            }
        }
        #endregion

		/// <summary>
		/// Timer state compared between frames; Unknown only exists to force the first comparison
		/// after Setup to count as a change.
		/// </summary>
		private enum GroupState
		{
			Unknown = 0,
			NotTimed = 1,
			InProgress = 2,
			Ending = 3,
			Ended = 4,
		}
	}
}
