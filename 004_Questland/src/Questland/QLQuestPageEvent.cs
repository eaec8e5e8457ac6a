/*
 * Lists mini events in a loop grid, with active ones ordered first and only those flagged for
 * display shown. Each event is bound to a QLQuestEventSlot in list mode. The list is rebuilt on
 * enable, when QuestEventEnded is raised (for example by a slot whose display window closed), and
 * once the earliest upcoming start time has passed.
 */
using System.Linq;
using UnityEngine;

namespace Questland
{
	public class QLQuestPageEvent : QLQuestPageBase
	{
		//Fields
		[SerializeField]
		QLQuestEventSlot _slotPrefab;
		[SerializeField]
		ScrollRectEx _scroll;
		[SerializeField]
		QLLoopGrid _grid;
		/// <summary>
		/// The earliest future start time among events, or int.MaxValue when none is pending;
		/// Update rebuilds once the clock passes it.
		/// </summary>
		int _nextQuestEventStartTimestamp = -1;

		protected override void Awake()
		{
			base.Awake();
			ListenToEvents(GameEventType.QuestEventEnded);
		}

		protected override void OnEnable()
		{
			_grid.OnGridItemCreateExpandedDelegate = CreateSlot;
			_grid.OnUpdateGridItemDelegate = SetComponent;

			SetContent();
			_scroll.verticalNormalizedPosition = 1f;
			// Badges of the existing slots are refreshed each time the page is enabled.
			_grid.ForEachElement(x =>
			{
				var slot = x as QLQuestEventSlot;
				if (slot != null)
					slot.RefreshBadge();
			});

			base.OnEnable();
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

		//Methods
		void SetContent()
		{
			var miniEvents = GameMaster.World.MiniEvents;
			// The ordering is stable and true sorts after false, so descending order puts active
			// events first while keeping their relative order.
			var events = miniEvents.GetAll().OrderByDescending(x => x.IsActive).ToList();

			var nextQuestEventStartTimestamp = int.MaxValue;
			for (int i = 0; i < events.Count; i++)
			{
				if (events[i].StartTimestamp > Timer.Timestamp())
				{
					// Keeps the minimum start time among events that have not yet started.
					nextQuestEventStartTimestamp = nextQuestEventStartTimestamp > (int) events[i].StartTimestamp ? (int) events[i].StartTimestamp : nextQuestEventStartTimestamp;
				}
			}

			_nextQuestEventStartTimestamp = nextQuestEventStartTimestamp;

			_grid.AddGridItems(events.Where(x => x.ShouldBeDisplayed), true);
			_grid.ResetPositioner();
		}

		MonoBehaviour CreateSlot(Transform parent)
		{
			var obj = Instantiate(_slotPrefab.gameObject, parent, false);
			if (obj == null)
				return null;
			ResourceLoader.SetLayer(obj.transform, gameObject.layer);
			return obj.GetComponent<QLQuestEventSlot>();
		}

		void SetComponent(object itemObject, MonoBehaviour slot, int index)
		{
			var quest = itemObject as MiniEvent;
			var loader = slot as QLQuestEventSlot;
			if (loader == null)
				return;
			if (quest != null)
				loader.Setup(quest, false);
		}
	}
}
