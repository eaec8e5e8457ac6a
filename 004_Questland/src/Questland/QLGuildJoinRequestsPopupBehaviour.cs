/*
 * Lists pending join requests for the player's guild in a recycling grid and offers accept-all and
 * reject-all. The grid calls CreateSlot to build rows and UpdateSlot to bind a HeroInfo to a row.
 * RefreshContent rebuilds the item list when the popup opens and on every GuildsUpdated event. The
 * bulk actions send one HandleJoinRequest per pending hero.
 */
using UnityEngine;

namespace Questland
{
    public class QLGuildJoinRequestsPopupBehaviour : GenericPopupBehaviour
    {
        [Header("Members"), Space(10)]
        [SerializeField] 
        private QLGuildJoinRequestSlotBehaviour _requestTemplate;
        [SerializeField] 
        private QLLoopGrid _grid;

        private Guilds _guilds;

        protected override void Awake()
        {
            // Event listening is registered before base.Awake. The grid delegates are set after
            // it, before OnEnable first fills the grid.
            Di.TryResolve(ref _guilds);
            ListenToEvents(GameEventType.GuildsUpdated);
            base.Awake();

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
                    RefreshContent();
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private MonoBehaviour CreateSlot(Transform parent)
        {
            QLGuildJoinRequestSlotBehaviour result = Instantiate(_requestTemplate, parent, false);
            if (result != null)
            {
                // New rows take the popup's layer so they render together with it.
                ResourceLoader.SetLayer(result.transform, gameObject.layer);
            }
            return result;
        }

        private void UpdateSlot(object item, MonoBehaviour behaviour, int index)
        {
            HeroInfo hero = item as HeroInfo;
            QLGuildJoinRequestSlotBehaviour slot = behaviour as QLGuildJoinRequestSlotBehaviour;
            // An item that is not a HeroInfo, or a row of another type, is logged and left
            // unbound.
            if (hero == null || slot == null)
            {
                Log.Message(MessageType.Warning, "cannot update guild slot");
                return;
            }

            slot.Setup(hero, _guilds.GetMyGuild());
        }

        private void RefreshContent()
        {
            Guild myGuild = _guilds.GetMyGuild();
            // Items are cleared first, so a missing guild leaves an empty list. Reposition then
            // lays out whatever was added.
            _grid.RemoveAllGridItems();
            if (myGuild != null)
            {
                var requests = myGuild.GetJoinRequests();
                for (int i = 0; i < requests.Count; i++)
                {
                    _grid.AddGridItem(requests[i]);
                }
            }
            _grid.Reposition();
        }

        /// <summary>
        /// Sends one accept per pending hero, each handled independently. A failure shows its error
        /// but does not stop the other requests.
        /// </summary>
        public void AcceptAllRequests()
        {
            Guild myGuild = _guilds.GetMyGuild();
            if (myGuild == null)
            {
                return;
            }
            var requests = myGuild.GetJoinRequests();
            for (int i = 0; i < requests.Count; i++)
            {
                HeroInfo hero = requests[i];
                myGuild.HandleJoinRequest(hero.ID, true, (success, error) =>
                {
                    if (!success)
                    {
                        AlertManager.Instance.ShowUntranslatedAlert(error);
                    }
                });
            }
        }

        /// <summary>
        /// Same as AcceptAllRequests, but each request is rejected.
        /// </summary>
        public void RejectAllRequests()
        {
            Guild myGuild = _guilds.GetMyGuild();
            if (myGuild == null)
            {
                return;
            }
            var requests = myGuild.GetJoinRequests();
            for (int i = 0; i < requests.Count; i++)
            {
                HeroInfo hero = requests[i];
                myGuild.HandleJoinRequest(hero.ID, false, (success, error) =>
                {
                    if (!success)
                    {
                        AlertManager.Instance.ShowUntranslatedAlert(error);
                    }
                });
            }
        }
    }
}
