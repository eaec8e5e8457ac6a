/*
 * Shows one gift item as a row in the gift list, with its name, description, amount and a pooled
 * icon, and sends that gift when its button is clicked. The grid's update callback calls Setup
 * with the item and the recipient hero ID, and each sub-step then fills one widget from the stored
 * item. A null item clears the texts and hides the icon instead of failing. The icon is taken from
 * the pool once and reused each time the slot is set up again.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace Questland
{
    public class ChooseGiftPopupSlotBehaviour : MonoBehaviour
    {

        /// <summary>
        /// Used both as the key for fetching a pooled icon and as the elements stripped from it, so
        /// the fetched icon matches the config applied to it.
        /// </summary>
        public static QLItemIcon.RemovableElement IconsPoolType = QLItemIcon.RemovableElement.Enahance |
                                                           QLItemIcon.RemovableElement.Price |
                                                           QLItemIcon.RemovableElement.Selected |
                                                           QLItemIcon.RemovableElement.Amount|
                                                           QLItemIcon.RemovableElement.Frame|
                                                           QLItemIcon.RemovableElement.Level;
        [SerializeField] private TextMeshProUGUI _itemName;
        [SerializeField] protected TextMeshProUGUI _itemAmount;
        [SerializeField] private TextMeshProUGUI _itemDescription;
        [SerializeField] private RectTransform _itemIconParent;
        [SerializeField] private int _iconSize;

        private QLItemIcon _itemIcon;
        protected GearItem _item;
        /// <summary>
        /// Recipient used by OnClickSend; only the two-argument Setup changes it, so the
        /// one-argument overload keeps the last value.
        /// </summary>
        protected int _sendGiftToHeroID;


        public void Setup(GearItem item,int sendGiftToHeroID)
        {
            _sendGiftToHeroID = sendGiftToHeroID;
            // The recipient is stored before delegating, so it is already set when the display
            // refresh runs.
            Setup(item);
        }

        public void Setup(GearItem item)
        {
            _item = item;
            // A null item is logged but not returned on; each setup step below handles null on its
            // own.
            if(_item == null)
            {
                GLog.Warning("Given item is null in choose gift popup slot");
            }
            SetupName();
            SetupDesc();
            SetupAmount();
            SetupItemIcon();
        }

        protected virtual void SetupAmount()
        {
            if(_item == null)
            {
                _itemAmount.text = String.Empty;
                return;
            }
            // The amount is shortened by BigNumberSymbolicated and appended after the localized
            // label and a colon.
            _itemAmount.text = Lexicon.Get(LexiconTags.I_AMOUNT) + ": " + StringFormatter.BigNumberSymbolicated(_item.Amount);
        }

        void SetupName()
        {
            if (_item == null)
            {
                _itemName.text = String.Empty;
                return;
            }
            _itemName.text = _item.Name.ToUpper();
        }

        void SetupDesc()
        {
            if (_item == null)
            {
                _itemDescription.text = String.Empty;
                return;
            }
            _itemDescription.text = _item.Description;
        }

        private void SetupItemIcon()
        {
            // With no item the whole icon area is hidden rather than showing an old icon.
            if(_item == null)
            {
                _itemIconParent.gameObject.Deactivate();
                return;
            }
            QLItemIcon icon = GetIcon();
            // A failed pool fetch hides the icon area; because _itemIcon stays null, the next
            // Setup tries the pool again.
            if (icon == null)
            {
                _itemIconParent.gameObject.Deactivate();
                GLog.Warning("Can't get icon from pool in choose gift popup slot behaviour");
                return;
            }
            _itemIconParent.gameObject.Activate();
            // The same icon object is reconfigured each time, so recycled slots don't take more
            // icons from the pool.
            icon.Set(new QLItemIcon.Config()
            { 
                Item = _item,
                ElementsToRemove = IconsPoolType,
                IconSize = _iconSize
            });
        }

        private QLItemIcon GetIcon()
        {
            // Fetched lazily and cached, so every later Setup on this slot reuses one pooled icon.
            if (_itemIcon == null)
            {
                _itemIcon = PoolsManagerBehaviour.GetIcon(IconsPoolType, _itemIconParent);
            }
            return _itemIcon;
        }


        #region Button Callback

        public void OnClickSend()
        {
            // Clicking a slot whose item is null does nothing.
            if(_item != null)
            {
                _item.TrySendAsGift(_sendGiftToHeroID);
            }
        }

        #endregion
    }
}
