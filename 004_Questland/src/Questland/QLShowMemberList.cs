/*
 * Opens the guild preview popup for the player's own guild; it does nothing when the Guilds
 * service or the guild is missing.
 */
using UnityEngine;

namespace Questland
{
    public class QLShowMemberList : MonoBehaviour
    {
        public void ShowMemberList()
        {
            Guilds guilds = Di.Resolve<Guilds>();
            if (guilds == null)
                return;
            Guild myGuild = guilds.GetMyGuild();
            if (myGuild == null)
                return;
            PopupManager.Instance.ShowPopup(PopupType.GuildPreview, myGuild, null, null);
        }
    }
}
