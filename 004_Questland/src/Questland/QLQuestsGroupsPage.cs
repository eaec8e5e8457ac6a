/*
 * Lists quest groups of one configured type in a looped grid, active groups first. The list is
 * rebuilt on enable and when QuestEventEnded arrives. Update also rebuilds it once the earliest
 * known future start time has passed, so a group appears once it starts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
	public class QLQuestsGroupsPage : QLQuestPageBase
	{
		[SerializeField] private QLQuestsGroupSlot _slotPrefab;
		[SerializeField] private ScrollRectEx _scroll;
		[SerializeField] private QLLoopGrid _grid;
		[SerializeField] private QuestsGroupType _groupType;

		/// <summary>
		/// -1 makes the first Update rebuild. SetContent sets it to the earliest future start, or
		/// int.MaxValue when there is none, which stops rebuilds from Update.
		/// </summary>
		private int _nextQuestEventStartTimestamp = -1;

		protected override void CustomAwake()
		{
			base.CustomAwake();

			ListenToEvents(GameEventType.QuestEventEnded);
		}

		protected override void CustomOnEnable()
		{
			_grid.OnGridItemCreateExpandedDelegate = CreateSlot;
			_grid.OnUpdateGridItemDelegate = SetComponent;

			SetContent();

			_scroll.verticalNormalizedPosition = 1;

			// Slots that are QLQuestEventSlot refresh their seen badge; other slot types are
			// skipped.
			_grid.ForEachElement((x) =>
			{
				QLQuestEventSlot slot = x as QLQuestEventSlot;
				if (slot != null)
					slot.RefreshBadge();
			});

			base.CustomOnEnable();
		}

		protected void Update()
		{
			if (_nextQuestEventStartTimestamp < Timer.Timestamp())
			{
				SetContent();
			}
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent.Type == GameEventType.QuestEventEnded)
				SetContent();

			base.OnGameEvent(gameEvent);
		}

		private void SetContent()
		{
			QuestsGroups questsGroups = GameMaster.World.QuestsGroups;
			// Only groups with hero data and the page's type are kept; OrderByDescending on a bool
			// is stable and puts active groups first in their original order.
			List<QuestsGroup> questsGroupsSortedByActive = questsGroups.GetAllAvailable().
				Where(x => x.GetHeroQuestsGroup() != null && x.GroupType == _groupType).
				OrderByDescending(x => x.IsActive).
				ToList();

			List<QuestsGroup> filteredEvents = new List<QuestsGroup>();
			int nextQuestEventStartTimestamp = int.MaxValue;

			for (int i = 0; i < questsGroupsSortedByActive.Count; i++)
			{
				QuestsGroup groupQuestsGroup = questsGroupsSortedByActive[i];

				// Tracks the smallest future StartTimestamp, cast to int; starts at 500 and 300
				// leave 300. Groups that have not started are still listed if ShouldBeDisplayed.
				if (groupQuestsGroup.StartTimestamp > Timer.Timestamp())
					nextQuestEventStartTimestamp = nextQuestEventStartTimestamp > (int)groupQuestsGroup.StartTimestamp
						? (int)groupQuestsGroup.StartTimestamp
						: nextQuestEventStartTimestamp;

				if (groupQuestsGroup.ShouldBeDisplayed)
					filteredEvents.Add(groupQuestsGroup);
			}

			_nextQuestEventStartTimestamp = nextQuestEventStartTimestamp;
			_grid.AddGridItems(filteredEvents, true);
			_grid.ResetPositioner();
		}

		/// <summary>
		/// Returns null with a warning when there is no prefab; otherwise the slot is moved to this
		/// page's layer.
		/// </summary>
		private MonoBehaviour CreateSlot(Transform parent)
		{
			if (_slotPrefab == null)
			{
				GLog.Warning("_slotPrefab is null");
				return null;
			}

			GameObject go = Instantiate(_slotPrefab.gameObject, parent, false);
			if (go == null)
			{
				GLog.Warning("Instantiated _slotPrefab is null");
				return null;
			}

			ResourceLoader.SetLayer(go.transform, gameObject.layer);

			return go.GetComponent<QLQuestsGroupSlot>();
		}

		/// <summary>
		/// Binds each group to its slot with isOnDetailsPanel false; a null item only logs.
		/// </summary>
		private void SetComponent(object itemObject, MonoBehaviour slot, int index)
		{
			QuestsGroup item = itemObject as QuestsGroup;
			QLQuestsGroupSlot behaviour = slot as QLQuestsGroupSlot;

			if (behaviour == null)
			{
				GLog.Warning("behaviour is not a 'QLQuestsGroupSlot'");
				return;
			}

			if (item == null)
				GLog.Warning("item is null");
			else
				behaviour.Setup(item, false);
		}
	}
}
