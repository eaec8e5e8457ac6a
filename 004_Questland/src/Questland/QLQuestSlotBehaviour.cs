/*
 * Fills one quest row from a quest ID: titles, reward widgets, progress, buttons, location icon
 * and, for event quests, a countdown. SetValues looks the quest up, resets the event timer state
 * and then runs the Set* helpers in a fixed order. The row keeps _id and _criterium so that later
 * button handlers (GoToQuest, CollectReward, Selected) work without the quest being passed again.
 * Update drives the countdown, and the splitter methods forward layout changes to an optional
 * QLHierarchySplitter.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLQuestSlotBehaviour : ExtendedMonoBehaviour
	{
		#region Inspector Values
		[SerializeField] private Image _icon;
		[SerializeField] private TextMeshProUGUI _title;
		[SerializeField] private TextMeshProUGUI _description;
		[SerializeField] private TextMeshProUGUI _points;
		[SerializeField] private TextMeshProUGUI _questDoneText;
		[SerializeField] private TextMeshProUGUI _questLevelRequires;
		[SerializeField] private TextMeshProUGUI _rewardsText;
		[SerializeField] private TextMeshProUGUI _progressInfo;
		[SerializeField] private TextMeshProUGUI _rewardGems;
		[SerializeField] private TextMeshProUGUI _stageNumber;

		[SerializeField] private RectTransform _rewardsWidget;
		[SerializeField] private RectTransform _singleRewardItemWidget;

		[SerializeField] private QLProgressBar _progressBar;
		[SerializeField] private GameObject    _iconNewQuest;
		[SerializeField] private GameObject    _questDoneHover;

		[SerializeField] private QLButtonLoader _buttonGo;
		[SerializeField] private QLButtonLoader _buttonCollect;

		[SerializeField] private TutorialElementBehaviour _tutorialElement;
		[SerializeField] private TutorialElementBehaviour _claimButtonTutorialElement;
		#endregion Inspector Values

		#region Private Members
		/// <summary>
		/// Set only after a quest with a criterium passes SetValues; CollectReward and Selected
		/// look the quest up by it again.
		/// </summary>
		private uint        _id;
		private QLItemIcon  _singleRewardIcon;
		private Quest.CriteriumInfo _criterium;
		private QLHierarchySplitter _splitter;
		/// <summary>
		/// True when the features-unlock check says the screen for the criterium's place should not
		/// be shown yet; it hides Go and shows the level requirement.
		/// </summary>
		private bool _goPlaceLocked;

		[Space(10), Header("EVENT QUEST"), SerializeField]
		private GameObject[] _nonEventQuestObjects;
		[SerializeField]
		private GameObject[] _eventQuestObjects;
		[SerializeField] private TextMeshProUGUI _eventTimer;

		private int    _timerSeconds;
		private bool   _isEventQuest;
		/// <summary>
		/// Absolute end time compared with Timer.Timestamp() in Update.
		/// </summary>
		private double _eventTimerTimestamp;
		/// <summary>
		/// Makes sure NewAchievementQuests is raised only once per SetValues after the timer
		/// expires.
		/// </summary>
		private bool   _eventRisen;
		#endregion Private Members

		#region Overrides
		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);
			// The splitter is optional; every layout method below does nothing when it is absent.
			_splitter = gameObject.GetComponent<QLHierarchySplitter>();
			base.Awake();
		}

		private void Update()
		{
			if(!_isEventQuest)
			{
				return;
			}

			// The cast truncates toward zero. An end of 1000.0 with now at 998.4 gives 1, and at
			// 1000.5 it gives 0, not a negative number, so expiry is detected only once now is at
			// least a full second past the end time.
			var timeLeftSeconds = (int)(_eventTimerTimestamp - Timer.Timestamp());
			if(timeLeftSeconds < 0)
			{
				if(_eventRisen)
				{
					return;
				}

				// On expiry the timer is hidden and the event is raised once, guarded by
				// _eventRisen.
				_eventTimer.gameObject.Deactivate();
				GameMaster.Events.Rise(GameEventType.NewAchievementQuests);
				_eventRisen = true;
				return;
			}
			if(timeLeftSeconds == _timerSeconds)
			{
				return;
			}

			if(_eventTimer != null)
			{
				_eventTimer.text = StringFormatter.TimeWithSymbols(timeLeftSeconds);
				_eventTimer.gameObject.Activate();
			}
		}


		/// <summary>
		/// Re-applies localized labels; each widget is optional and skipped when unassigned.
		/// </summary>
		protected override void UpdateLocalization()
		{
			if(_buttonGo != null)
			{
				_buttonGo.UpdateContent(Lexicon.Get(LexiconTags.B_GO));
			}

			if(_buttonCollect != null)
			{
				_buttonCollect.UpdateContent(Lexicon.Get(LexiconTags.B_CLAIM));
			}

			if(_questDoneText != null)
			{
				_questDoneText.text = Lexicon.GetByTextTag("B_DONE");
			}
			base.UpdateLocalization();
		}

		private void ShowEventElements()
		{
			SwitchEventElements(true);
		}

		private void HideEventElements()
		{
			SwitchEventElements(false);
		}

		/// <summary>
		/// Event-only and non-event-only objects are always toggled in opposite directions.
		/// </summary>
		private void SwitchEventElements(bool showEvent)
		{
			for(var i = 0; i < _eventQuestObjects.Length; i++)
			{
				_eventQuestObjects[i].ChangeActive(showEvent);
			}
			for(var i = 0; i < _nonEventQuestObjects.Length; i++)
			{
				_nonEventQuestObjects[i].ChangeActive(!showEvent);
			}
		}
		#endregion Overrides

		#region Public Setters
		public void SetValues(uint id)
		{
			if(this == null || this.Destroyed())
			{
				return;
			}

			var quest = GameMaster.Quests.GetQuest(id);
			if(quest == null)
			{
				Log.Message(MessageType.Warning, "null quest passed to quest slot");
				return;
			}

			// Event state is reset for every quest, so a reused row never keeps another quest's
			// countdown.
			_isEventQuest = quest.Data.HasEventTimer;
			_timerSeconds = 0;
			_eventTimerTimestamp = quest.Data.EventTimer;
			_eventRisen = false;
			SwitchEventElements(_isEventQuest);

			// The event elements are already switched before this early return, but the text and
			// buttons keep their previous content.
			if(!quest.HasCriterium)
			{
				Log.Message(MessageType.Warning, "There is no criteriums in quest with id: " + quest.ID);
				return;
			}

			_id = id;
			_criterium = quest.Criterium;
			if(_tutorialElement != null)
			{
				// Tutorial elements are tagged with the quest ID cast to int.
				_tutorialElement.UserData = (int)_id;
			}
			if(_claimButtonTutorialElement != null)
			{
				_claimButtonTutorialElement.UserData = (int)_id;
			}
			_goPlaceLocked = !GameMaster.World.FeaturesUnlock.ShouldShowScreen(GameMaster.Switcher.PlaceToScreen(quest.Criterium.Place));


			// The order matters: SetSharedContent hides the single reward widget and reads
			// _criterium through SetLocationInfo, then SetSingleReward may show the widget again.
			SetSharedContent(quest);
			SetSingleReward(quest);
			SetMultiRewards(quest);
			SetProgress(quest);
			SetGemsReward(quest);
			SetPoints(quest);
			SetButtons(quest);
			SetCustomWidgets(quest);
		}

		private void SetSharedContent(Quest quest)
		{
			if(this == null || this.Destroyed() || quest == null || quest.Criterium == null)
			{
				return;
			}

			_title.text       = StringFormatter.ParseTags(quest.Name,               _title.color);
			_description.text = StringFormatter.ParseTags(quest.Criterium.Description, _description.color);

			// The new-quest icon appears only for non-event quests of type Quest that report
			// IsNew.
			_iconNewQuest.SetActive(!_isEventQuest && quest.IsNew() && quest.QuestType == QuestType.Quest);
			_singleRewardItemWidget.gameObject.SetActive(false);
			SetLocationInfo(quest);
		}

		private void SetButtons(Quest quest)
		{
			if(this == null || this.Destroyed() || quest == null)
			{
				return;
			}

			// The collect button is touched only when its active state differs from Completed.
			if(_buttonCollect != null && _buttonCollect.gameObject.activeSelf != quest.Completed)
			{
				_buttonCollect.gameObject.SetActive(quest.Completed);
				_buttonCollect.IsEnabled = quest.Completed;
			}
			if(_buttonGo != null)
			{
				_buttonGo.gameObject.SetActive(!quest.Completed && !_goPlaceLocked);
			}

			// Daily tasks never show the collect button, whatever was set above.
			if(quest.QuestType == QuestType.DailyTask && _buttonCollect != null)
			{
				_buttonCollect.gameObject.SetActive(false);
				_buttonCollect.IsEnabled = false;
			}
		}

		private void SetCustomWidgets(Quest quest)
		{
			if(this == null || this.Destroyed() || quest == null)
			{
				return;
			}

			if(_questDoneText != null)
			{
				_questDoneText.gameObject.SetActive(quest.Completed);
			}

			if(_questDoneHover != null)
			{
				_questDoneHover.SetActive(quest.Completed);
			}

			if(_questLevelRequires != null)
			{
				// The label text is refreshed only while locked; its visibility also requires the
				// quest to be incomplete.
				if(_goPlaceLocked)
				{
					_questLevelRequires.text = Lexicon.Get(LexiconTags.I_BARTER_REQUIRES_LEVEL, GameMaster.World.FeaturesUnlock.ScreenUnlockLevel(GameMaster.Switcher.PlaceToScreen(quest.Criterium.Place)));
				}
				_questLevelRequires.gameObject.SetActive(_goPlaceLocked && !quest.Completed);
			}
		}

		private void SetProgress(Quest quest)
		{
			if(this == null || this.Destroyed() || quest == null || _progressBar == null)
			{
				return;
			}

			if(!quest.HasCriterium)
			{
				Log.Message(MessageType.Error, "There is no criteriums in quest with id: " + quest.ID);
				return;
			}

			var completedValue = quest.Criterium.CompletedValue;
			var requiredValue  = quest.Criterium.RequiredValue;

			_progressBar.gameObject.SetActive(true);
			// The float cast avoids integer division. For example, 3 of 10 gives 0.3 and the text
			// "3/10".
			_progressBar.Value = (float)completedValue / requiredValue;

			if(_progressInfo != null)
			{
				_progressInfo.text = completedValue + "/" + requiredValue;
			}
		}

		private void SetGemsReward(Quest quest)
		{
			if(this == null || this.Destroyed() || quest == null || _rewardGems == null)
			{
				return;
			}

			// Only Goal quests touch the gems widget; for other types it keeps its previous state.
			if(quest.QuestType != QuestType.Goal)
			{
				return;
			}

			_rewardGems.gameObject.SetActive(quest.Reward.Premium > 0);
			_rewardGems.text = quest.Reward.Premium.ToString();
		}

		private void SetPoints(Quest quest)
		{
			if(this == null || this.Destroyed() || quest == null || _points == null)
			{
				return;
			}

			// Only daily tasks touch the points widget.
			if(quest.QuestType != QuestType.DailyTask)
			{
				return;
			}

			_points.gameObject.SetActive(quest.RewardDailyPoints > 0);
			_points.text = quest.RewardDailyPoints.ToString();
		}

		private void SetSingleReward(Quest quest)
		{
			if(this == null || this.Destroyed() || _singleRewardItemWidget == null)
			{
				return;
			}

			if(quest == null)
			{
				_singleRewardItemWidget.gameObject.Deactivate();
				return;
			}

			// The icon is created once under the widget and reused on later calls.
			if(_singleRewardIcon == null)
			{
				_singleRewardIcon = ResourceLoader.CreateIcon(_singleRewardItemWidget);
			}

			GearItem item = quest.RewardLoot;
			if(item == null)
			{
				_singleRewardItemWidget.gameObject.Deactivate();
				return;
			}

			_singleRewardItemWidget.gameObject.Activate();
			_singleRewardIcon.gameObject.Activate();
			_singleRewardIcon.Set(new QLItemIcon.Config {Item = item, IconSize = 45, ShowLevel = false, OnItemSelected = (l) => { item.ShowPopup(); }});
		}
		private void SetMultiRewards(Quest quest)
		{
			if(this == null || this.Destroyed() || _rewardsWidget == null ||  _rewardsText == null)
			{
				return;
			}

			if(quest == null)
			{
				_rewardsWidget.gameObject.Deactivate();
				_rewardsText.text = string.Empty;
				return;
			}

			// Other quest types return without touching the rewards widget or text.
			if(quest.QuestType != QuestType.Quest)
			{
				return;
			}

			_rewardsWidget.gameObject.SetActive(quest.QuestType == QuestType.Quest);

			// Each positive amount adds its icon, the number and three spaces. For example, 50
			// experience, 0 gold and 5 gems give "[xp]50   [gems]5   ".
			string rewardSum = quest.RewardExperience > 0                ? QLTextIconGetter.GetIconString(QLTextIconType.Experience)  + quest.RewardExperience           + "   " : string.Empty;
			rewardSum       += quest.Reward.Basic > 0                    ? QLTextIconGetter.GetIconString(QLTextIconType.Gold)        + quest.Reward.Basic               + "   " : string.Empty;
			rewardSum       += quest.Reward.Premium > 0                  ? QLTextIconGetter.GetIconString(QLTextIconType.Gems)        + quest.Reward.Premium             + "   " : string.Empty;
			rewardSum       += quest.RewardItemUpgradeCurrency  > 0      ? QLTextIconGetter.GetIconString(QLTextIconType.Ethernium)   + quest.RewardItemUpgradeCurrency  + "   " : string.Empty;
			_rewardsText.text = rewardSum;
		}

		private void SetLocationInfo(Quest quest)
		{
			ResourceLoader.GetQuestIcon(quest.Criterium.Place, quest.Criterium.BattleLocation, _icon);
			if(_icon != null && _icon.sprite != null)
			{
				// Resizes the icon to the sprite's own pixel size.
				_icon.rectTransform.SetUIWidth(_icon.sprite.rect.width);
				_icon.rectTransform.SetUIHeight(_icon.sprite.rect.height);
			}

			if(_stageNumber != null)
			{
				// Uses the _criterium field, which SetValues assigns before SetSharedContent calls
				// this.
				var battleLocation = GameMaster.World.BattleLocations.GetBattleLocationByType(_criterium.BattleLocation);
				if(battleLocation == null)
				{
					_stageNumber.text = string.Empty;
					return;
				}

				// Unknown locations show no stage name; otherwise the name is shown in upper case.
				_stageNumber.text = _criterium.BattleLocation == Tornelia.Questland.Battle.BattleLocationType.Unknown ? string.Empty : battleLocation.Name.ToUpper();
			}
		}
		#endregion Public Setters

		public void GoToQuest()
		{
			GoToPlace();
		}

		private void GoToPlace()
		{
			_criterium.Go();
		}

		public void CollectReward()
		{
			Quest quest = GameMaster.Quests.QuestByID(_id);
			if(quest == null)
			{
				Log.Message(MessageType.Error, "cannot collect quest reward, quest is null, id", _id);
				return;
			}

			// Does nothing unless the quest is waiting to be collected.
			if(!quest.IsToCollect)
			{
				return;
			}

			Reward reward = quest.CurrentReward();
			if(reward != null)
			{
				// The reward is claimed and shown, and the quest is marked collected locally,
				// before the request is sent and without waiting for a response.
				reward.Claim();
				reward.Show();
			}

			quest.Data.Collected = 1;

			_singleRewardItemWidget.gameObject.SetActive(false);
			GameMaster.Quests.CollectQuest(_id);
			GameMaster.Events.Rise(GameEventType.NewAchievementQuests);

			QuestsCollectRequest request = new QuestsCollectRequest(quest.ID);
			TutorialInitial.SaveableStep step = (TutorialInitial.SaveableStep) QLTutorialManager.Instance.GetLastSavedStep();
			// Advances the saved initial tutorial step: FirstBattleEnded becomes
			// FirstQuestClaimed, ItemUpgraded becomes SecondQuestClaimed, and any other step stays
			// as it is.
			TutorialInitial.SaveableStep nextStep = step == TutorialInitial.SaveableStep.FirstBattleEnded
				? TutorialInitial.SaveableStep.FirstQuestClaimed
				: step == TutorialInitial.SaveableStep.ItemUpgraded
					? TutorialInitial.SaveableStep.SecondQuestClaimed
					: step;
			// The tutorial step is added to the request only while the initial tutorial is active
			// and that step is not yet completed.
			if(QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial) && !QLTutorialManager.Instance.IsSaveAbleStepCompleted(TutorialType.Initial, (int)nextStep))
			{
				request.AdditionalParameters = new System.Collections.Generic.Dictionary<string, string>
				{
					{"tutorial_step", Tutorial.Pack((int) nextStep, TutorialType.Initial, false).ToString()}
				};
			}

			GameMaster.Network.SendRequest(request);
		}

		public void Selected()
		{
			Quest quest = GameMaster.Quests.GetQuest(_id);
			// Completed quests do not open the details popup.
			if(quest == null || quest.Completed)
			{
				return;
			}
			PopupManager.Instance.ShowPopup(PopupType.QuestDetails, quest, () =>
			{
				// After the popup closes, the quest is marked seen and the row is rebuilt through
				// SetValues.
				quest.MarkSeen();
				SetValues(_id);
			});
		}

		public uint GetQuestID()
		{
			return _id;
		}

		public bool IsSplitted 
		{
			// False when no splitter component is present.
			get { return _splitter != null && _splitter.IsSplitted; }
		}

		public void ChangeLocalPosition(Vector2 newPosition)
		{
			if(_splitter == null)
			{
				return;
			}
			_splitter.ChangeLocalPosition(newPosition);
		}

		public void ChangeLocalScale(Vector3 localScale)
		{
			if(_splitter == null)
			{
				return;
			}
			_splitter.ChangeLocalScale(localScale);
		}

		public void Split()
		{
			if(_splitter == null)
			{
				return;
			}
			_splitter.Split();
		}
	}
}
