/*
 * Main panel of the player's own guild. It puts a badge on the manage button and, each time it is
 * enabled, asks the server for the current guild and records that guild's ID as the last one seen.
 */
using UnityEngine;

namespace Questland
{
    public class QLMyGuildPanelBehviour : GenericPanel
    {
        [Header("Guild"), Space(10)]
        [SerializeField]
        private Transform _manageBadgeParent;

        protected override void Awake()
        {
            base.Awake();
            QLBadge.CreateBadge(new QLBadge.Config { 
                Parent = _manageBadgeParent, 
                Events = BadgeActions.GuildEvents(), 
                CounterDelegate = BadgeActions.GuildManage }
            );
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateGuildInfo();
            // Stores the current guild ID in gameplay settings each time the panel opens.
            GameplaySettings.LastGuildID.Set(GameMaster.Hero.Stats.GuildID);
        }

        private static void UpdateGuildInfo()
        {
            // No response handler is passed with this request.
            GameMaster.Network.SendRequest(new GuildGetGuildRequest(GameMaster.Hero.Stats.GuildID));
        }

        public void ManageGuild()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.MyGuildManagement);
        }
    }
}
