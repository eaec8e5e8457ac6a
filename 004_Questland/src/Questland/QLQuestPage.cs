/*
 * Shows one quest list (daily tasks, goals or quests, chosen by the inherited _type) in a loop
 * grid, and counts down to the daily reset. The grid creates slots from _slotPrefab through
 * CreateSlot and binds each Quest through SetComponent. SetContent rebuilds the grid and the score
 * label on enable and on some game events, sorting with the rule matching the type. The
 * ISplittableUI members forward to a QLHierarchySplitter on the same object, and each does nothing
 * when that component is absent.
 */
using UnityEngine;
using TMPro;

namespace Questland
{
	public class QLQuestPage : QLQuestPageBase, ISplittableUI
	{
		[SerializeField]
		ScrollRectEx _scrollV;
		[SerializeField]
		QLLoopGrid _grid;
		[SerializeField]
		TextMeshProUGUI _dailyTimer;
		[SerializeField]
		TextMeshProUGUI _labelScore;
		[SerializeField]
		GameObject _slotPrefab;

		QLHierarchySplitter _splitter;
		int _lastTimerSeconds;

		protected override void Awake()
		{
			// QuestViewed is subscribed but not handled in the switch below; it only reaches
			// base.OnGameEvent.
			ListenToEvents(GameEventType.QuestViewed, GameEventType.NewAchievementQuests, GameEventType.HeroInventoryChanged, GameEventType.TutorialCompleted);

			_splitter = gameObject.GetComponent<QLHierarchySplitter>();

			base.Awake();
		}

		protected override void OnEnable()
		{
			// The create and bind delegates are assigned before SetContent fills the grid.
			_grid.OnGridItemCreateExpandedDelegate = CreateSlot;
			_grid.OnUpdateGridItemDelegate = SetComponent;

			SetContent();
			// Every enable scrolls the list back to the top.
			_scrollV.verticalNormalizedPosition = 1f;

			base.OnEnable();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.NewAchievementQuests:
				case GameEventType.HeroInventoryChanged:
				case GameEventType.TutorialCompleted:
					SetContent();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		protected void Update()
		{
			if (_dailyTimer)
			{
				var secondsLeft = Timer.GetSecondsLeft(TimerType.DailyFeaturesReset);

				// The text is rewritten only when the whole-second value changes; zero or less
				// shows an empty timer.
				if(secondsLeft != _lastTimerSeconds)
				{
					_lastTimerSeconds = secondsLeft;
					_dailyTimer.text = secondsLeft > 0 ? StringFormatter.TimeWithSymbols(secondsLeft) : string.Empty;
				}
			}
		}

		//Grid methods
		MonoBehaviour CreateSlot(Transform parent)
		{
			var obj = Instantiate(_slotPrefab, parent, false);
			if (obj == null)
				return null;
			ResourceLoader.SetLayer(obj.transform, gameObject.layer);
			return obj.GetComponent<QLQuestSlotBehaviour>();
		}

		void SetComponent(object itemObject, MonoBehaviour slot, int index)
		{
			var quest = itemObject as Quest;
			var loader = slot as QLQuestSlotBehaviour;
			// A slot that is not a QLQuestSlotBehaviour is logged and skipped; an item that is not
			// a Quest leaves the slot unchanged.
			if (loader == null)
			{
				Log.Message(MessageType.Warning, "quest slot behaviour is null, type: ", _type);
				return;
			}
			if (quest != null)
				loader.SetValues(quest.ID);
		}

		//Additional methods
		System.Collections.Generic.List<Quest> GetQuests()
		{
			return Sort(GameMaster.Quests.GetQuestsByType(_type));
		}
		
		/// <summary>
		/// Any quest type without its own sort rule yields an empty list, so the page shows
		/// nothing.
		/// </summary>
		System.Collections.Generic.List<Quest> Sort(System.Collections.Generic.List<Quest> list)
		{
			switch (_type)
			{
				case QuestType.DailyTask:
				return SortDailyTasks(list);
				case QuestType.Goal:
				return SortGoals(list);
				case QuestType.Quest:
				return SortQuests(list);
			}
			return new System.Collections.Generic.List<Quest>();
		}

		/// <summary>
		/// Sorts in place: quests with an event timer first, then earlier EventTimer, completed
		/// ones, higher CompletedValue (only when both have a criterium), new ones, and finally
		/// ascending ID.
		/// </summary>
		static System.Collections.Generic.List<Quest> SortQuests(System.Collections.Generic.List<Quest> list)
		{
			list.Sort((Quest x, Quest y) =>
			{
				int compare = y.Data.HasEventTimer.CompareTo(x.Data.HasEventTimer);
				if (compare != 0)
					return compare;
				
				compare = x.Data.EventTimer.CompareTo(y.Data.EventTimer);
				if (compare != 0)
					return compare;
					
				compare = y.Completed.CompareTo(x.Completed);
				if (compare != 0)
					return compare;

				if (x.HasCriterium && y.HasCriterium)
				{
					int value = y.Criterium.CompletedValue.CompareTo(x.Criterium.CompletedValue);
					if (value != 0)
						return value;
				}

				compare = y.IsNew().CompareTo(x.IsNew());
				if (compare != 0)
					return compare;
				
	
				return x.ID.CompareTo(y.ID);
			});
			return list;
		}

		/// <summary>
		/// Sorts by ascending Progress, then by higher ChainIndex first.
		/// </summary>
		static System.Collections.Generic.List<Quest> SortGoals(System.Collections.Generic.List<Quest> list)
		{
			list.Sort((Quest x, Quest y) =>
			{
				int compare = x.Progress().CompareTo(y.Progress());
				if (compare != 0)
					return compare;
				return y.ChainIndex.CompareTo(x.ChainIndex);
			});
			return list;
		}

		/// <summary>
		/// Sorts unfinished tasks first (false sorts before true), then tasks whose screen is
		/// unlocked, then higher CompletedValue, then lower screen unlock level, then ascending
		/// ChainIndex.
		/// </summary>
		static System.Collections.Generic.List<Quest> SortDailyTasks(System.Collections.Generic.List<Quest> list)
		{
			list.Sort((Quest x, Quest y) =>
			{
				int compare = x.Completed.CompareTo(y.Completed);
				if (compare != 0)
					return compare;

				bool isXUnlocked = GameMaster.World.FeaturesUnlock.ShouldShowScreen(GameMaster.Switcher.PlaceToScreen(x.Criterium.Place));
				bool isYUnlocked = GameMaster.World.FeaturesUnlock.ShouldShowScreen(GameMaster.Switcher.PlaceToScreen(y.Criterium.Place));
				
				// The values are negated so that unlocked tasks (negated to false) sort ahead of
				// locked ones.
				compare = (!isXUnlocked).CompareTo(!isYUnlocked);
				if (compare != 0)
					return compare;

				compare = y.Criterium.CompletedValue.CompareTo(x.Criterium.CompletedValue);
				if (compare != 0)
					return compare;
				
				var xUnlockLevel = GameMaster.World.FeaturesUnlock.ScreenUnlockLevel(GameMaster.Switcher.PlaceToScreen(x.Criterium.Place));
				var yUnlockLevel = GameMaster.World.FeaturesUnlock.ScreenUnlockLevel(GameMaster.Switcher.PlaceToScreen(y.Criterium.Place));

				compare = xUnlockLevel.CompareTo(yUnlockLevel);
				if (compare != 0)
					return compare;
				
				
				return x.ChainIndex.CompareTo(y.ChainIndex);
			});
			return list;
		}

		void SetContent()
		{
			SetSlots();
			SetDailyTasksScore();
		}

		void SetDailyTasksScore()
		{
			// Only the daily task page shows a score.
			if (_type != QuestType.DailyTask)
				return;

			_labelScore.text = Lexicon.Get(LexiconTags.I_SCORE) + " <size=18>" + GameMaster.Hero.Data.DailyTaskPoints + "</size>";
		}

		void SetSlots()
		{
			// Each call clears the grid and re-adds every quest in sorted order.
			_grid.RemoveAllGridItems();
			var quests = GetQuests();
			for (int i = 0; i < quests.Count; i++)
			{
				_grid.AddGridItem(quests[i]);
			}
			_grid.Reposition(false);
		}

		public bool IsSplitted { get { return _splitter != null && _splitter.IsSplitted; } }

		public void ChangeLocalPosition(Vector2 newPosition)
		{
			if (_splitter == null)
				return;

			_splitter.ChangeLocalPosition(newPosition);
		}

		public void ChangeLocalScale(Vector3 localScale)
		{
			if (_splitter == null)
				return;

			_splitter.ChangeLocalScale(localScale);
		}

		public void Split()
		{
			if (_splitter == null)
				return;

			_splitter.Split();
		}
	}
}
