/*
 * Keeps a pooled list of quest group slots for one tab. The quests tab shows visible groups by
 * descending SortOrder. The championships tab puts active groups first, then championship groups,
 * and tracks the earliest future start time. SetContent hides slots whose group left the list,
 * then fills the list by reusing matching slots, reactivating hidden ones or instantiating new
 * ones. It runs on enable, on quest-end, reward-claim and level-up events, and from Update once
 * the stored start time has passed.
 */
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
	public class QLNormalQuestsGroupsPage : QLQuestPageBase
	{
		[SerializeField] private QLQuestsGroupSlot _slotPrefab;
		[SerializeField] private QLQuestsGroupSlotChampionships _championshipsSlotPrefab;
		[SerializeField] private ScrollRectEx _scroll;
		[SerializeField] private Transform _questsSlotsParent;

		/// <summary>
		/// -1 is below any current timestamp, so the first Update rebuilds the list. int.MaxValue
		/// means no future start is awaited.
		/// </summary>
		private int _nextQuestEventStartTimestamp = -1;
		private readonly List<QLQuestsGroupSlot> _spawnedGroupsSlots = new List<QLQuestsGroupSlot> ();
		private bool _hasBeenInitialized;

		protected override void CustomAwake()
		{
			base.CustomAwake();
			ListenToEvents(GameEventType.QuestEventEnded, GameEventType.QuestsGroupRewardClaimed, GameEventType.LevelUp);
		}

		protected override void CustomOnEnable()
		{
			SetContent();

			foreach (var slot in _spawnedGroupsSlots)
			{
				if (slot != null)
					slot.RefreshBadge();
			}

			if (!_hasBeenInitialized)
			{
				// Scrolls to the top only on the first enable. Later enables keep the scroll
				// position.
				_scroll.verticalNormalizedPosition = 1;
				_hasBeenInitialized = true;
			}

			base.CustomOnEnable();
		}

		protected void Update()
		{
			// Example: with now at 1000 and groups starting at 1500 and 1200, the stored value is
			// 1200. The list rebuilds on the first frame after 1200, and that rebuild stores 1500.
			if (_nextQuestEventStartTimestamp < Timer.Timestamp())
				SetContent();
		}

		protected override void OnGameEvent(GameEvent ev)
		{
			Refresh();
			base.OnGameEvent(ev);
		}

		void Refresh()
		{
			var groupsToDisplay =	GetCurrentGroupsToDisplay(out var nextEventStart);
			SetContent(nextEventStart, groupsToDisplay);
		}

		List<QuestsGroup> GetCurrentGroupsToDisplay(out int nextEventStart)
		{
			switch (_type)
			{
				case QuestType.Quest:
					return GetQuestsForQuestsTab(out nextEventStart);
				case QuestType.Event:
					return GetQuestsForChampionshipsTab(out nextEventStart);
				default:
					GLog.Error("Quests page behaviour for given tab is not implemented", "Quests group page type: ", _type);
					// int.MaxValue stops Update from rebuilding for a tab type without an
					// implementation.
					nextEventStart = int.MaxValue;
					return new List<QuestsGroup>();
			}
		}

		private List<QuestsGroup> GetQuestsForQuestsTab(out int nextEventStart)
		{
			var questsGroups = GameMaster.World.QuestsGroups;
			var groupsToDisplay = questsGroups
			                      .GetAllAvailable()
			                      .Where(x => x.ShouldBeVisibleInQuestsPage && x.GetHeroQuestsGroup() != null && x.ShouldBeDisplayed)
			                      .OrderByDescending(x => x.SortOrder)
			                      .ToList()
			;

			// The quests tab never waits for a start time.
			nextEventStart = int.MaxValue;
			return groupsToDisplay;
		}

		private List<QuestsGroup> GetQuestsForChampionshipsTab(out int nextEventStart)
		{
			var questsGroups = GameMaster.World.QuestsGroups;
			var filteredGroups = questsGroups
			                .GetAllAvailable()
			                .Where(x => x.ShouldBeVisibleInChampionshipsPage  && x.GetHeroQuestsGroup() != null)
			                .OrderByDescending(x => x.IsActive)
			                .ThenByDescending(x => x.IsChampionship)
			                .ThenByDescending(x => x.SortOrder)
			                .ToList();

			var groupsToDisplay = new List<QuestsGroup>();
			nextEventStart = int.MaxValue;

			for (var i = 0; i < filteredGroups.Count; i++)
			{
				var quest = filteredGroups[i];
				if (quest.StartTimestamp > Timer.Timestamp())
				{
					// Keeps the smallest start time still in the future. Groups that have already
					// started do not change it.
					nextEventStart = nextEventStart > (int)quest.StartTimestamp ? (int)quest.StartTimestamp : nextEventStart;
				}

				if (quest.ShouldBeDisplayed)
				{
					groupsToDisplay.Add(quest);
				}
			}

			return groupsToDisplay;
		}

		private void SetContent(int nextEventStart = int.MaxValue, List<QuestsGroup> groupsToDisplay = null)
		{
			// Calls without a list, from enable and Update, compute the list and the next start
			// here. Refresh passes both in.
			if (groupsToDisplay == null)
				groupsToDisplay = GetCurrentGroupsToDisplay(out nextEventStart);
			_nextQuestEventStartTimestamp = nextEventStart;

			foreach (var slot in _spawnedGroupsSlots)
			{
				if (!slot.gameObject.activeSelf)
					continue;
				
				// A slot whose group is no longer listed is hidden, not destroyed, so the loop
				// below can reuse it.
				var isCurrentlySlotGroupSlectedToDisplayed = groupsToDisplay.Any(x => x.GroupID == slot.QuestsGroup.GroupID);
				if (!isCurrentlySlotGroupSlectedToDisplayed)
					slot.gameObject.SetActive(false);
			}

			foreach (var questsGroup in groupsToDisplay)
			{
				// A slot that already holds this group, active or hidden, is found by GroupID and
				// taken first.
				var slot = _spawnedGroupsSlots.FirstOrDefault(x => x.QuestsGroup != null && x.QuestsGroup.GroupID == questsGroup.GroupID);
				if (slot == null)
				{
					// Otherwise a hidden slot of the matching kind is taken. The comparison holds
					// when the slot is a championships slot exactly when the group is a
					// championship.
					var inactiveSlot = _spawnedGroupsSlots.FirstOrDefault(x => !x.gameObject.activeSelf && x.GetType() == typeof(QLQuestsGroupSlotChampionships) == questsGroup.IsChampionship);
					if (inactiveSlot != null)
					{
						slot = inactiveSlot;
					}
					else
					{
						QLQuestsGroupSlot slotPrefab = _slotPrefab;
						// Championship groups get the regular prefab when no championships prefab
						// is assigned.
						if(questsGroup.IsChampionship && _championshipsSlotPrefab != null)
							slotPrefab = _championshipsSlotPrefab;
						slot = Instantiate(slotPrefab, _questsSlotsParent, false);
						_spawnedGroupsSlots.Add(slot);
					}
				}
				slot.Setup(questsGroup, false);
				slot.gameObject.SetActive(true);
			}
		}
	}
}
