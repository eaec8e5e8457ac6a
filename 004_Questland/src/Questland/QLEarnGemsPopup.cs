/*
 * Lists the player's Goal quests in a looping grid and rebuilds every slot when the popup opens
 * and whenever quests, inventory or tutorial state change. The grid asks CreateSlot for new slot
 * objects and SetComponent to fill them from each Quest. SetSlots clears the grid, adds the sorted
 * quests and repositions it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLEarnGemsPopup : GenericPopupBehaviour
    {
        #region SerializeFields
        [Header("Prefabs")]
        [SerializeField]
        GameObject _slotPrefab;
        [Header("Loop grid")]
        [SerializeField]
        ScrollRect _scrollView;
        [SerializeField]
        QLLoopGrid _grid;
        #endregion

        #region MonoBehaviour methods

        public override Tornelia.Stone.TweenBase Show(object parameter)
        {
            SetSlots();

            // 1 is the top of a vertical ScrollRect, so the rebuilt list opens at its start.
            _scrollView.verticalNormalizedPosition = 1;

            return base.Show(parameter);
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.NewAchievementQuests, GameEventType.HeroInventoryChanged,
                GameEventType.TutorialCompleted);

            // Hooked in Awake so the grid can build and fill slots before the first Show.
            _grid.OnGridItemCreateExpandedDelegate += CreateSlot;
            _grid.OnUpdateGridItemDelegate += SetComponent;

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.NewAchievementQuests:
                case GameEventType.HeroInventoryChanged:
                case GameEventType.TutorialCompleted:
                    SetSlots();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        MonoBehaviour CreateSlot(Transform parent)
        {
            // Returns the slot's QLQuestSlotBehaviour, or null when the prefab lacks one.
            GameObject step = Instantiate(_slotPrefab, parent, false);

            if (step == null)
                return null;

            return step.GetComponent<QLQuestSlotBehaviour>();
        }

        void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            // A slot without a QLQuestSlotBehaviour only logs a warning; an item that is not a
            // Quest leaves the slot unchanged.
            Quest quest = itemObject as Quest;
            QLQuestSlotBehaviour questBackground = slot as QLQuestSlotBehaviour;

            if (questBackground == null)
            {
                Log.Message(MessageType.Warning, "quest slot behaviour is null, type: ", QuestType.Goal);
                return;
            }

            if (quest != null) questBackground.SetValues(quest.ID);
        }
        #endregion

        #region Private methods

        List<Quest> GetQuests()
        {
            // Sorts the returned list in place: lower Progress() first, with ties broken by higher
            // ChainIndex first. For example, progress 0.2 comes before 0.5, and at equal progress
            // chain index 3 comes before 1.
            List<Quest> quests = GameMaster.Quests.GetQuestsByType(QuestType.Goal);

            quests.Sort((x, y) =>
            {
                int r = x.Progress().CompareTo(y.Progress());

                if (r != 0) return r;

                return y.ChainIndex.CompareTo(x.ChainIndex);
            });


            return quests;
        }

        void SetSlots()
        {
            // A full rebuild each time, so the grid holds only the current quests, in sorted
            // order.
            _grid.RemoveAllGridItems();

            List<Quest> quests = GetQuests();

            for (int i = 0; i < quests.Count; i++)
            {
                _grid.AddGridItem(quests[i]);
            }

            _grid.Reposition(false);
        }
        #endregion
    }
}
