// Part of the start program: the placeholders of the pieces that list rewards and their chances (the
// drop rates' lines of a package's buy popup and of the possible rewards' lists, the mail's reward
// slots), with what their layouts hold; the shops' own chests take their lines in Shops.cs.
using Questland;
using UnityEngine;

namespace GameStart
{
    public static partial class Placeholders
    {
        private static void Rewards()
        {
            // A package's buy popup and the possible rewards' lists (the big one and the small one):
            // their drop rates' lines; the lists' rewards lie in rows in a scroll view.
            Popup<QLPackageItemBuyPopup>(PopupType.BuyPackage, DropRateLines);
            foreach (var type in new[] { PopupType.RewardsListPopup, PopupType.RewardsListPopupSmall })
                Popup<QLPossibleRewardsPopupBehaviour>(type, popup =>
                {
                    DropRateLines(popup);
                    LoopList(ChildOf<UnityEngine.UI.ScrollRect>(popup), (QLLoopGrid)Get(popup, "_grid"));
                });
            // The mail popup: its message's view spawns a reward slot per gear item, gems and gold.
            Popup<QLMailPopupBehaviour>(PopupType.MailMessage,
                mail => Set(Get(mail, "_mailSlot"), "_rewardPrefab", Template<QLRewardPopupSlot>().transform));
        }

        /// <summary>
        /// The drop rates' list of a chest or popup: the line that it writes a chance on (a group's
        /// quality, an extra loot, an empty line between) is a text.
        /// </summary>
        private static void DropRateLines(Component holder)
        {
            Set(Get(holder, "_dropRateInfo"), "_linePrefab", Template<TMPro.TextMeshProUGUI>().gameObject);
        }
    }
}
