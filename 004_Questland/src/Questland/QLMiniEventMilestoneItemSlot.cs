/*
 * Shows one item in a milestone row, either as a requirement with a "current/required" amount or
 * as a reward with an "xN" amount. When tapped, it opens a popup that matches the item's kind.
 * Both setups keep the popup for item lookups, and the icon is created once under the icon parent
 * and reconfigured on later calls.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLMiniEventMilestoneItemSlot : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _amountText;
        [SerializeField] private Transform _itemIconParent;
        [SerializeField] private Color _unmetRequirementTextColor;
        [SerializeField] private QLMiniEventMilestonesPopup _claimPopup;

        private QLItemIcon _itemIcon;

        public void SetupAsRequiredItem(
            QLMiniEventMilestonesPopup claimPopup, uint itemId, int requiredCount, int currentCount)
        {
            _claimPopup = claimPopup;
            GearItem gearItem = _claimPopup.GetItemByTemplateID(itemId);
            int currentAmount = gearItem.Amount;
            _amountText.SetText($"{currentAmount.BigNumberSymbolicated()}/{requiredCount.BigNumberSymbolicated()}");

            // A passed count of 3 against 5 colors the text and dims the icon to half alpha; a met
            // requirement leaves both unchanged.
            bool hasEnoughItem = currentCount >= requiredCount;
            if (!hasEnoughItem)
            {
                _amountText.color = _unmetRequirementTextColor;
            }

            SpawnItemIcon(gearItem, requiredCount, !hasEnoughItem);
        }

        public void SetupAsReward(QLMiniEventMilestonesPopup claimPopup, uint itemId, int amount)
        {
            _claimPopup = claimPopup;
            _amountText.SetText("x" + amount.BigNumberSymbolicated());
            _amountText.alignment = TextAlignmentOptions.MidlineRight;
            SpawnItemIcon(_claimPopup.GetItemByTemplateID(itemId), amount);
        }

        private void SpawnItemIcon(GearItem item, int amount, bool disabled = false)
        {
            if (_itemIcon == null)
            {
                _itemIcon = ResourceLoader.CreateIcon(_itemIconParent);
            }

            // The icon's own amount label is removed because _amountText shows the amount; taps
            // use the amount passed in here.
            _itemIcon.Set(new QLItemIcon.Config
            {
                Item = item,
                IconSize = 56,
                Alpha = disabled ? 0.5f : 1f,
                OnItemSelected = x => OnMainRewardTap(item, amount),
                ElementsToRemove = QLItemIcon.RemovableElement.Amount
            });
        }

        private void OnMainRewardTap(GearItem item, int amount)
        {
            // Builds a fresh item from the template with the shown amount, so the popup reflects
            // that amount.
            item = GearItem.CreateItem(item.TemplateID, amount);
            // The checks run in order (giftbox, usable, orb, then details), so an item matching
            // several kinds opens the first matching popup.
            if (item.IsGiftbox)
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config {ItemToBuy = item});
            }
            else if (item.IsUsable())
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config
                {
                    ItemToBuy = item
                });
            }
            else if (item.IsOrb)
            {
                PopupManager.Instance.ShowPopup(PopupType.Glyph, new QLOrbPopupBehaviour.GlyphPopupSetup
                {
                    Glyph = item,
                    ShowButtons = false
                });
            }
            else
            {
                // A part opens the details of the item it combines into, which takes on the part's
                // origin, and the part itself is passed alongside.
                GearItem combinedItem = item.IsPart ? item.ShardCombineItem : item;
                if (item.IsPart)
                {
                    combinedItem.Data.Origin = item.Origin;
                }

                PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters
                {
                    Item = combinedItem,
                    ItemPart = item.IsPart ? item : null
                });
            }
        }
    }
}
