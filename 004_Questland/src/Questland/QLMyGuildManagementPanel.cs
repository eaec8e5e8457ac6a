/*
 * Guild management panel with a join-request badge and three buttons that open member popups after
 * checking the player's rank. Handling join requests and removing members need Owner or Officer;
 * promoting members needs Owner. If there is no hero record, the buttons silently do nothing.
 */
using UnityEngine;

namespace Questland
{
    public class QLMyGuildManagementPanel : GenericPanel
    {
        [Header("Guild Manage"), Space(10)]
        [SerializeField]
        private Transform _joinRequestsBadgeParent;

        private IMyHeroInfo _myHeroInfo;

        protected override void Awake()
        {
            Di.TryResolve(ref _myHeroInfo);
            base.Awake();
            // The badge shows the join-request count and refreshes on guild events.
            QLBadge.CreateBadge(new QLBadge.Config { 
                Parent = _joinRequestsBadgeParent, 
                Events = BadgeActions.GuildEvents(), 
                CounterDelegate = BadgeActions.GuildJoinRequestsCount }
            );
        }

        public void ManageJoinRequests()
        {
            HeroInfo me = _myHeroInfo.Me();
            if (me == null)
            {
                return;
            }
            // Any other rank gets an untranslated alert instead of the popup.
            if (me.GuildRank != GuildRankType.Owner && me.GuildRank != GuildRankType.Officer)
            {
                AlertManager.Instance.ShowUntranslatedAlert("only owner or officer can accept/reject join requests");
                return;
            }
            PopupManager.Instance.ShowPopup(PopupType.GuildJoinRequests);
        }

        public void RemoveMembers()
        {
            HeroInfo me = _myHeroInfo.Me();
            if (me == null)
            {
                return;
            }
            if (me.GuildRank != GuildRankType.Owner && me.GuildRank != GuildRankType.Officer)
            {
                AlertManager.Instance.ShowUntranslatedAlert("only owner or officer can remove members");
                return;
            }
            PopupManager.Instance.ShowPopup(PopupType.GuildRemoveMembers);
        }

        public void PromoteMembers()
        {
            HeroInfo me = _myHeroInfo.Me();
            if (me == null)
            {
                return;
            }
            // Officers are refused here, unlike in the two methods above.
            if (me.GuildRank != GuildRankType.Owner)
            {
                AlertManager.Instance.ShowUntranslatedAlert("only owner can edit members");
                return;
            }
            PopupManager.Instance.ShowPopup(PopupType.GuildPromoteMembers);
        }
    }
}
