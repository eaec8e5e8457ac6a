/*
 * Popup listing the local hero's guild members in a loop grid, with one removal row per member.
 * Awake resolves Guilds, subscribes to guild updates and wires the grid's create and update
 * delegates. Each refresh, on enable or on a guild update, empties the grid, adds every member and
 * repositions it. The grid then calls UpdateSlot to bind each member to a row.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class QLGuildRemoveMembersPopupBehaviour : GenericPopupBehaviour
    {
        [Space(10)]
        [Header("Members")]
        [SerializeField]
        private QLGuildMemberRemoveSlotBehaviour _requestTemplate;
        [SerializeField]
        private QLLoopGrid _grid;

        private Guilds _guilds;

        protected override void Awake()
        {
            Di.TryResolve(ref _guilds);
            ListenToEvents(GameEventType.GuildsUpdated);
            base.Awake();

            // The grid calls CreateSlot when it needs a new row and UpdateSlot when it binds a
            // member to a row.
            _grid.OnGridItemCreateExpandedDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = UpdateSlot;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            RefreshContent();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.GuildsUpdated:
                    {
                        RefreshContent();
                    }
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private MonoBehaviour CreateSlot(Transform parent)
        {
            var behaviour = Instantiate(_requestTemplate, parent, false);

            if (behaviour != null)
            {
                // The new row is put on the popup's layer so it renders together with the popup.
                ResourceLoader.SetLayer(behaviour.transform, gameObject.layer);
            }

            return behaviour;
        }

        private void UpdateSlot(object item, MonoBehaviour behaviour, int index)
        {
            HeroInfo hero = item as HeroInfo;
            QLGuildMemberRemoveSlotBehaviour slot = behaviour as QLGuildMemberRemoveSlotBehaviour;

            // Items that are not HeroInfo, or rows that are not removal slots, are skipped with a
            // warning.
            if (hero == null || slot == null)
            {
                Log.Message(MessageType.Warning, "cannot update guild slot");
                return;
            }

            slot.Setup(hero, _guilds.GetMyGuild());
        }

        private void RefreshContent()
        {
            Guild guild = _guilds.GetMyGuild();

            // The grid is always cleared, so without a guild it ends up empty.
            _grid.RemoveAllGridItems();

            if (guild != null)
            {
                List<HeroInfo> members = guild.GetMembers(true);
                for (int i = 0; i < members.Count; i++)
                {
                    _grid.AddGridItem(members[i]);
                }
            }

            // Repositioning runs after the items are added, so the layout matches the new list.
            _grid.Reposition();
        }
    }
}
