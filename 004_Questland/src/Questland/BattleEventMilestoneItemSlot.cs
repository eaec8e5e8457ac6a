/*
 * Shows one item in the battle event milestone claim popup, either as a requirement with an
 * owned-over-required counter or as a reward with an amount, and opens the matching detail popup
 * when its icon is tapped. The owning popup is passed in on setup and turns template ids into
 * GearItem instances. The icon is created once per slot and reconfigured on each setup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Questland
{
    public class BattleEventMilestoneItemSlot : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _amountText;
        [SerializeField]
        private Transform _itemIconParent;
        [SerializeField]
        private Color _metRequirementTextColor;
        [SerializeField]
        private Color _unmetRequirementTextColor;
        [SerializeField]
        private QLBattleEventMilestonesClaimPopup _claimPopup;
        /// <summary>
        /// Created on the first SpawnItemIcon call and reused by later setups.
        /// </summary>
        private QLItemIcon _itemIcon;

        public void SetupAsRequiredItem(QLBattleEventMilestonesClaimPopup claimPopup, uint itemId, int requiredCount, int currentCount)
        {
            _claimPopup = claimPopup;
            GearItem item = _claimPopup.GetItemByTemplateID(itemId);
            // Wearables are counted through the world's wearable amount for the template; other
            // items use the item's own Amount.
            int itemAmount = item.IsWearable() ? GameMaster.World.Items.WearableAmount(item.TemplateID) : item.Amount;
            _amountText.SetText(StringFormatter.BigNumberSymbolicated(itemAmount) + "/" + StringFormatter.BigNumberSymbolicated(requiredCount));
            // Text colour and icon dimming follow the caller's currentCount, not the itemAmount
            // shown in the text.
            bool hasRequiredAmount = currentCount >= requiredCount;
            _amountText.color = hasRequiredAmount ? _metRequirementTextColor : _unmetRequirementTextColor;
            SpawnItemIcon(item, requiredCount, !hasRequiredAmount);
        }

        public void SetupAsReward(QLBattleEventMilestonesClaimPopup claimPopup, uint itemId, int amount)
        {
            _claimPopup = claimPopup;
            _amountText.SetText("x" + StringFormatter.BigNumberSymbolicated(amount));
            // SetupAsRequiredItem does not reset this alignment when the same slot is reused.
            _amountText.alignment = TextAlignmentOptions.MidlineRight;
            SpawnItemIcon(_claimPopup.GetItemByTemplateID(itemId), amount);
        }

        private void SpawnItemIcon(GearItem item, int amount, bool disabled = false)
        {
            if (_itemIcon == null)
            {
                _itemIcon = ResourceLoader.CreateIcon(_itemIconParent);
            }

            // Alpha 0.5 dims an unmet requirement; the icon's own amount label is removed because
            // _amountText shows the number, and a tap passes this slot's amount on.
            _itemIcon.Set(new QLItemIcon.Config
            {
                Item = item, IconSize = 56, Alpha = disabled ? 0.5f : 1,
                OnItemSelected = x => OnMainRewardTap(item, amount),
                ElementsToRemove = QLItemIcon.RemovableElement.Amount
            });
        }

        private void OnMainRewardTap(GearItem item, int amount)
        {
            // A new item is built from the template with the shown amount, so the popup shows that
            // quantity rather than the popup's own instance.
            item = GearItem.CreateItem(item.TemplateID, amount);
            if (item.IsGiftbox)
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config { ItemToBuy = item });
            }
            else if (item.IsUsable())
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config { ItemToBuy = item });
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
                // A part opens the details of the item it combines into, copying the part's origin
                // onto it and passing the part itself as ItemPart.
                GearItem targetItem = item.IsPart ? item.ShardCombineItem : item;
                if (item.IsPart)
                {
                    targetItem.Data.Origin = item.Origin;
                }

                PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters
                {
                    Item = targetItem, ItemPart = item.IsPart ? item : null
                });
            }
        }
    }
}
