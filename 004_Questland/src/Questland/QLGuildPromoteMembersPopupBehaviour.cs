/*
 * Popup that shows the local hero's guild through a single preview component. The content
 * refreshes when the popup is enabled and whenever a guild-update or member-info event arrives.
 */
using UnityEngine;

namespace Questland
{
    public class QLGuildPromoteMembersPopupBehaviour : GenericPopupBehaviour
    {
        [Space(10)]
        [Header("Members")]
        [SerializeField]
        private GameObject _guildPreviewTemplate;
        [SerializeField]
        private Transform _slotParent;

        private Guilds _guilds;
        private QLGuildPreviewBehaviour _guildPreview;

        protected override void Awake()
        {
            Di.TryResolve(ref _guilds);
            ListenToEvents(GameEventType.GuildsUpdated, GameEventType.GuildMemberInfoChanged);
            base.Awake();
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
                case GameEventType.GuildMemberInfoChanged:
                    {
                        RefreshContent();
                    }
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private QLGuildPreviewBehaviour GetGuildPreview()
        {
            // The instance is kept by RefreshContent, which assigns the result to _guildPreview,
            // so the template is instantiated only once.
            if (_guildPreview != null) { return _guildPreview; }

            GameObject inst = Instantiate(_guildPreviewTemplate, _slotParent, false);
            // A null instance logs a warning and returns null, which RefreshContent then reports
            // and stops on.
            if (inst == null)
            {
                Log.Message(MessageType.Warning, "Guild preview prefab is equal null");
                return null;
            }

            return inst.GetComponent<QLGuildPreviewBehaviour>();
        }

        private void RefreshContent()
        {
            _guildPreview = GetGuildPreview();
            if (_guildPreview == null)
            {
                Log.Message(MessageType.Warning, "Guild preview component is equal null");
                return;
            }

            // The guild is fetched again on every refresh, so the preview always reflects the
            // current guild data.
            _guildPreview.Setup(_guilds.GetMyGuild());
        }
    }
}
