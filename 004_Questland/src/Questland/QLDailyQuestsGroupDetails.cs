/*
 * Shows the details of one quests group: a looped grid of its quests, the hero's total points, a
 * bar across its milestones, and a row of milestone reward icons with point markers.
 * Setup(QuestsGroup) stores the group. Every later refresh (inventory change, reward claimed,
 * claim callback) rebuilds the whole panel from that stored group through the parameterless Setup.
 * Opening the details also marks the group as seen.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
	public class QLDailyQuestsGroupDetails : ExtendedMonoBehaviour
	{
		[SerializeField] private ScrollRectEx _questsDetailsScroll;
		[SerializeField] private QLLoopGrid _questsDetailsGrid;
		[SerializeField] private QLQuestsGroupDetailsSlot _detailsSlotPrefab;
		[SerializeField] private QLProgressBar _progressBar;
		[SerializeField] private QLDailyQuestsRewardIcon _rewardsIconTemplate;
		[SerializeField] private GameObject _rewardsParent;
		[SerializeField] private GameObject _pointsParent;
		[SerializeField] private QLQuestPointWidget _pointsTemplate;
		[SerializeField] private TextMeshProUGUI _currentPointsText;

		private QuestsGroup _questsGroup;
		private bool _requestSent;

		/// <summary>
		/// Pools of reward icons and point markers, index-aligned with the milestones; both lists
		/// are only added to together, so an index valid in one is valid in the other.
		/// </summary>
		private readonly List<QLDailyQuestsRewardIcon> _spawnedIcons = new List<QLDailyQuestsRewardIcon>();
		private readonly List<QLQuestPointWidget> _spawnedPoints = new List<QLQuestPointWidget>();

		protected override void CustomAwake()
		{
			ListenToEvents(GameEventType.HeroInventoryChanged, GameEventType.QuestsGroupRewardClaimed);

			// Resets the grid positioner two frames after Awake; the grid is checked again because
			// it may be gone by then.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
			{
				if (_questsDetailsGrid != null)
					_questsDetailsGrid.ResetPositioner();
			}, this));

			base.CustomAwake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
					// Inventory changes rebuild on the next frame; the this != null check skips
					// the rebuild if the panel was destroyed meanwhile.
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
					{
						if (this != null)
							Setup();
					}, this));
					break;
				case GameEventType.QuestsGroupRewardClaimed:
					if (this != null)
						Refresh();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		private void Refresh()
		{
			if (_questsGroup == null)
			{
				GLog.Info("Could not refresh: _questsGroup is null");
				return;
			}

			Setup();
		}

		protected override void CustomOnEnable()
		{
			// The grid creates slots through CreateSlot and binds each QuestsGroupQuest to a slot
			// through SetComponent.
			_questsDetailsGrid.OnGridItemCreateExpandedDelegate = CreateSlot;
			_questsDetailsGrid.OnUpdateGridItemDelegate = SetComponent;

			base.CustomOnEnable();
		}

		/// <summary>
		/// Stores the group that every later refresh rebuilds from; with a null group, Setup only
		/// logs.
		/// </summary>
		public void Setup(QuestsGroup guestsGroup)
		{
			_questsGroup = guestsGroup;

			Setup();
		}

		/// <summary>
		/// SetContent fills the quest list and point total, RefreshBadge marks the group seen, then
		/// the bar and reward row are rebuilt from the same group.
		/// </summary>
		private void Setup()
		{
			if (_questsGroup == null)
			{
				GLog.Info("_questsGroup is null");
				return;
			}

			SetContent();
			RefreshBadge();

			SetupProgressBar();
			SetupRewards();
		}

		/// <summary>
		/// The bar is split into equal sections, one per milestone sorted by RequiredPoints, and
		/// filled partially inside the section of the first milestone not yet reached. Points at or
		/// above the last milestone give 1; no milestones leave 0.
		/// </summary>
		private void SetupProgressBar()
		{
			HeroQuestsGroup heroQuestsGroup = _questsGroup.GetHeroQuestsGroup();
			if (heroQuestsGroup == null)
				return;

			long totalPoints = heroQuestsGroup.GetTotalScore();
			QuestsGroupMilestoneTier[] milestones = _questsGroup.Milestones.OrderBy(x => x.RequiredPoints).ToArray();

			float progressValue = 0;

			for (int i = 0; i < milestones.Length; ++i)
			{
				QuestsGroupMilestoneTier milestone = milestones[i];
				if (milestone.RequiredPoints > totalPoints)
				{
					int milestoneIndex = i;
					int prevMilestoneIndex = milestoneIndex - 1;

					// 0 is the required amount for the very first tier in the daily quests
					long prevRequiredPoints = prevMilestoneIndex >= 0 ? milestones[prevMilestoneIndex].RequiredPoints : 0;
					long requiredPoints = milestone.RequiredPoints;

					// Example: milestones 50, 100, 200 and 130 points. The first unmet milestone
					// is 200 at index 2 with previous 100, so 30/100 = 0.3 and the result is 2/3 +
					// 0.3/3 ≈ 0.767.
					float progressBetweenMilestones = ((float) totalPoints - prevRequiredPoints) / (requiredPoints - prevRequiredPoints);
					float partialProgressValue = progressBetweenMilestones / milestones.Length;

					float fillPerSection = 1f / milestones.Length;

					float progressMade = fillPerSection * milestoneIndex;

					progressValue = progressMade + partialProgressValue;

					break;
				}

				if (i == milestones.Length - 1)
					progressValue = 1;
			}

			_progressBar.SetValue(progressValue, false, 0.2f);
		}

		/// <summary>
		/// Reuses pooled icon and point pairs by index, instantiates new ones from the hidden
		/// templates when there are more milestones than pooled pairs, and hides leftovers; i
		/// carries over into the second loop. Milestones are used in list order here, not sorted as
		/// in SetupProgressBar.
		/// </summary>
		private void SetupRewards()
		{
			_rewardsIconTemplate.gameObject.SetActive(false);
			_pointsTemplate.gameObject.SetActive(false);

			List<QuestsGroupMilestoneTier> milestones = _questsGroup.Milestones;

			int i = 0;

			for (; i < milestones.Count; i++)
			{
				var milestone = milestones[i];

				QLDailyQuestsRewardIcon icon;
				QLQuestPointWidget point;

				if (_spawnedIcons.Count > i)
				{
					icon = _spawnedIcons[i];
					point = _spawnedPoints[i];
				}
				else
				{
					icon = Instantiate(_rewardsIconTemplate, _rewardsParent.transform, false);
					_spawnedIcons.Add(icon);

					point = Instantiate(_pointsTemplate, _pointsParent.transform, false);
					_spawnedPoints.Add(point);
				}

				point.gameObject.SetActive(true);
				bool isClaimed = milestone.IsClaimed();
				// A marker shows as reached when its reward can be claimed or already was;
				// RequiredPoints is cast to int for display.
				point.SetVales(milestone.CanBeClaimed() || isClaimed, isClaimed, (int)milestone.RequiredPoints);

				// milestone is declared inside the loop body, so each icon's closure claims its
				// own milestone.
				icon.Setup(milestone, () => ClaimMilestone(milestone));
				icon.gameObject.SetActive(true);
			}

			for (; i < _spawnedIcons.Count; i++)
			{
				_spawnedIcons[i].gameObject.SetActive(false);
				_spawnedPoints[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Claims only when CanBeClaimed and passes Refresh as the callback.
		/// </summary>
		private void ClaimMilestone(QuestsGroupMilestoneTier milestone)
		{
			if (milestone.CanBeClaimed())
			{
				milestone.ClaimReward(Refresh, null);
			}
		}

		/// <summary>
		/// Adds the group ID to the seen set only if absent, so repeat openings add no duplicate,
		/// then raises QuestEventSeen.
		/// </summary>
		private void RefreshBadge()
		{
			GameplaySettings.SeenQuestsGroups.ModifyInPlace(x =>
			{
				if (!x.Contains(_questsGroup.GroupID))
					x.Add(_questsGroup.GroupID);
			});

			GameMaster.Events.Rise(GameEventType.QuestEventSeen);
		}

		private void SetContent()
		{
			List<QuestsGroupQuest> quests = _questsGroup.Quests;

			if (quests == null)
			{
				GLog.Warning("quest group quests are null");
				return;
			}

			// Keeps only quests with hero data, then sorts stably by completion. Quests whose
			// positive DoneLimit is reached move after the rest (false sorts before true). Quests
			// with DoneLimit <= 0 count as not completed.
			IOrderedEnumerable<QuestsGroupQuest> preparedContent = quests
				.Where(x =>
				{
					if (x.HeroQuestsGroup == null)
						return false;

					if (x.HeroQuestsGroupQuest == null)
						return false;

					return true;
				})
				.OrderBy(x =>
				{
					bool areEmpty = x.DoneLimit <= 0;

					if (areEmpty)
						return false;

					bool areAllCompleted = x.DoneLimit <= x.HeroQuestsGroupQuest.CompletedTimes;

					return areAllCompleted;
				});

			// If the hero group is missing, the method returns before the grid is filled, so the
			// grid keeps its old items.
			HeroQuestsGroup heroQuestsGroup = GameMaster.World.HeroQuestsGroups.Get(_questsGroup.GroupID);
			if (heroQuestsGroup == null)
			{
				GLog.Error("Daily quests: HeroQuestsGroup is null");
				return;
			}

			_currentPointsText.text = StringFormatter.StatNumber(heroQuestsGroup.GetTotalScore());
			// Each ID is prepended to the accumulator, so the log lists quest IDs in reverse
			// order.
			GLog.Info("Daily Quest Hero Quests Group quests: {"
				+ heroQuestsGroup.GetQuests().Aggregate(string.Empty, (acc, x) => acc = x.QuestID + "; " + acc) + "}");

			_questsDetailsGrid.AddGridItems(preparedContent, true);
			_questsDetailsScroll.verticalNormalizedPosition = 1;
		}

		/// <summary>
		/// New slots are moved to this panel's layer.
		/// </summary>
		private MonoBehaviour CreateSlot(Transform parent)
		{
			GameObject go = Instantiate(_detailsSlotPrefab.gameObject, parent, false);

			ResourceLoader.SetLayer(go.transform, gameObject.layer);

			return go.GetComponent<QLQuestsGroupDetailsSlot>();
		}

		/// <summary>
		/// A null or non-quest item leaves the slot untouched; a slot of the wrong type only logs a
		/// warning.
		/// </summary>
		private void SetComponent(object itemObject, MonoBehaviour slot, int index)
		{
			QuestsGroupQuest item = itemObject as QuestsGroupQuest;
			QLQuestsGroupDetailsSlot behaviour = slot as QLQuestsGroupDetailsSlot;

			if (behaviour == null)
			{
				Log.Message(MessageType.Warning, "event quest slot behaviour is null");
				return;
			}

			if (item != null)
				behaviour.Setup(item);
		}
	}
}
