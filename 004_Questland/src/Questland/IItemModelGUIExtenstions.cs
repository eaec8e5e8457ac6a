/*
 * Extension methods that open the right popup for a GearItem and open the guild gift-sending popup
 * for it. ShowPopup checks the item's kind in a fixed order and stops at the first match. Anything
 * not caught by those checks falls through to the item comparison popup. TrySendAsGift checks
 * three things before it asks the server for the guild: guild membership, whether the gift popup
 * is already visible, and the local guild lookup. It then opens the popup in the response
 * callback.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Questland
{
    public static class IItemModelGUIExtenstions
    {
        /// <summary>Shows the popup of a reward item as the given amount (see GearItem.OnRewardTap).</summary>
        public static void OnRewardTap(this GearItem item, int amount)
        {
            GearItem.OnRewardTap(item, amount);
        }

        public static void ShowPopup(this GearItem item, List<long> itemsIdsList = null, GetItem customItemProvider = null, bool isSpawnedFromIndex = false, System.Action<GearItem> customSeenAction = null, bool showButtons = true)
        {
            // The order of checks decides the popup: an item that is both a pet and usable gets
            // the pet popup, because the pet check runs first.
            if (item.IsPet())
            {
                PopupManager.Instance.ShowPopup(PopupType.Pet, new QLPetPopupBehaviour.Config { Pet = item});
                return;
            }

            if (item.IsGiftbox)
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config { ItemToBuy = item });
                return;
            }

            if (item.IsUsable() || item.Slot == GearItem.EquipSlot.GuildBanner)
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config{ItemToBuy = item});
                return;
            }

            if (item.IsOrb)
            {
                // The glyph popup always gets ShowButtons = false, whatever showButtons was passed
                // in.
                PopupManager.Instance.ShowPopup(PopupType.Glyph, new QLOrbPopupBehaviour.GlyphPopupSetup
                {
                    Glyph = item,
                    ShowButtons = false,
                    IsSpawnedFromIndex = isSpawnedFromIndex
                });
                return;
            }

            // A part is shown as the item it combines into, and the part itself is passed
            // separately as ItemPart. The part's Origin is written into the combined item's Data
            // before display.
            var showedItem = item.IsPart ? item.ShardCombineItem : item;
            if (item.IsPart)
            {
                showedItem.Data.Origin = item.Origin;
            }

            PopupManager.Instance.ShowPopup(PopupType.ItemComaprison,
                new QLItemDetailsBehaviour.Parameters
                {
                    Item = showedItem,
                    ItemPart = item.IsPart ? item : null,
                    ItemsList = itemsIdsList,
                    CustomItemProvider = customItemProvider,
                    IsSpawnedFromIndex = isSpawnedFromIndex,
                    CustomMarkItemAsSeen = customSeenAction,
                    ShowButtons = showButtons
                });
        }

        public static void TrySendAsGift(this GearItem item, int sendGiftToHeroID = 0)
        {
            if (!GameMaster.Hero.IsInGuild())
            {
                AlertManager.Instance.ShowAlert("I_ALERT_CANT_SEND_GIFT_NOT_IN_GUILD");
                return;
            }

            // If the gift popup is already open, the method returns silently, so a second one is
            // never requested.
            if (PopupManager.Instance.IsPopupVisible(PopupType.SendGiftPopup)) return;

            // If this lookup returns null, the method logs a warning and stops without sending any
            // network request.
            var guild = Di.Resolve<Guilds>().GetGuild(GameMaster.Hero.Stats.GuildID, true);
            if (guild == null)
            {
                Log.Message(MessageType.Warning, "Can't get guild with id: " + GameMaster.Hero.Stats.GuildID);
                return;
            }
            
            // The popup opens only once the GuildGetGuildRequest response arrives, and the
            // response object itself is not read. sendGiftToHeroID is passed through unchanged as
            // memberHeroID, so it stays 0 when the caller leaves it out.
            GameMaster.Network.SendRequest(new GuildGetGuildRequest(GameMaster.Hero.Stats.GuildID), (GuildGetGuildRequest request) =>
            {
                PopupManager.Instance.ShowPopup(PopupType.SendGiftPopup, new SendGiftPopupBehaviour.Config
                {
                    ChosenGift = item,
                    memberHeroID = sendGiftToHeroID
                });
            }, false, true);
        }
    }
}
