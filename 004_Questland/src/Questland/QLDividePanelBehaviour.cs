/*
 * Runs a forge panel where the player picks one owned gear item and one renew token, previews what
 * dividing returns, and commits the divide. Selections come from popup callbacks (SetItemToRenew,
 * SetTokenItem) or from the static SetCurrency and InitialItemID before the panel opens. Every
 * change reruns Setup, which rebuilds the button, the switch locks and each preview icon from
 * _selectedItem, _selectedCurrency and _isDivideForParts. OnClickDivide builds a Reward, applies
 * the item and token changes to local state, shows the reward, sends CraftingItemRenewRequest,
 * then calls Reset. Each preview slot creates its icon once through GetIcon and reuses it
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;

namespace Questland
{
    // Renew Gear Item Panel   
    public class QLDividePanelBehaviour : GenericPanel
    {
        [SerializeField]
        private QLButtonLoader _divideButton;

        [SerializeField]
        private GameObject _emptyCurrencySlot;
        [SerializeField]
        private GameObject _emptyItemSlot;

        [SerializeField]
        private RectTransform _renewCurrencyIconParent;
        [SerializeField]
        private RectTransform _itemIconParent;
        [SerializeField]
        private RectTransform _itemUpgradeCurrencyIconParent;
        [SerializeField]
        private RectTransform _partsIconParent;
        [SerializeField]
        private RectTransform _goldIconParent;
        [SerializeField]
        private RectTransform _reforgeCurrencyParent;
        [SerializeField]
        private QLGrid _gridForRecivedItems;

        [SerializeField]
        private SwitchBehaviour _gearSwitch;
        [SerializeField]
        private SwitchBehaviour _partSwitch;
        [SerializeField]
        private GameObject _gearSwitchLock;
        [SerializeField]
        private GameObject _partSwitchLock;

        [SerializeField]
        private TextMeshProUGUI _normalTokenCurrencyAmount;
        [SerializeField]
        private TextMeshProUGUI _superTokenCurrencyAmount;

        /// <summary>
        /// Cached icons, one per preview slot, filled by GetIcon on first use and reactivated on
        /// later Setup passes instead of being recreated.
        /// </summary>
        private QLItemIcon _spawnedItemIcon;
        private QLItemIcon _spawnedRenewCurrencyIcon;
        private QLItemIcon _spawnedItemUpgradeCurrencyIcon;
        private QLItemIcon _spawnedPartsIcon;
        private QLItemIcon _spawnedReforgeCurrency;
        
        /// <summary>
        /// One-shot flag: when true, the next SetupSelectedCurrency fills _selectedCurrency with
        /// GetBestCurrency and then clears the flag.
        /// </summary>
        private bool _autoTokenInsert;
        private GearItem _selectedItem;
        /// <summary>
        /// Static, so a token chosen through SetCurrency before the panel is enabled survives into
        /// OnEnable; OnDisable clears it so the choice does not carry over to the next opening.
        /// </summary>
        private static GearItem _selectedCurrency;
        /// <summary>
        /// Static mode flag: true shows and performs a divide into parts, false returns a level 1
        /// copy of the gear. It is forced to true whenever there is no item or the item is at level
        /// 1 or below.
        /// </summary>
        private static bool _isDivideForParts;
        /// <summary>
        /// Item ID to preselect when the panel is next enabled; OnEnable consumes it and sets it
        /// back to 0, so 0 means nothing to preselect.
        /// </summary>
        public static long InitialItemID;

        public static void SetCurrency(uint id)
        {
            // Looks the token up by template ID among the world's items; an unknown template
            // leaves the selection null, so the token slot shows empty and auto-picking runs on
            // the next Reset.
            GearItem item = GameMaster.World.Items.FindItemByTemplateId(id);

            if (item == null)
                _selectedCurrency = null;
            else
                _selectedCurrency = item;
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            // The result slots are registered with the grid before base.Awake so that
            // SortedReposition in Setup can lay them out; the reforge slot is optional and is only
            // added when assigned.
            _gridForRecivedItems.AddChild(_partsIconParent.transform);
            _gridForRecivedItems.AddChild(_itemUpgradeCurrencyIconParent.transform);
            _gridForRecivedItems.AddChild(_goldIconParent.transform);
            if (_reforgeCurrencyParent != null)
                _gridForRecivedItems.AddChild(_reforgeCurrencyParent.transform);
            base.Awake();
        }

        protected override void OnDisable()
        {
            _selectedCurrency = null;
            base.OnDisable();
        }

        protected override void OnEnable()
        {
            // Reset runs first so the panel starts from a clean state; SetItemToRenew then sets
            // the item and runs Setup a second time with it.
            Reset();
            if (InitialItemID != 0)
            {
                SetItemToRenew(InitialItemID);
                // Cleared after use so a later enable does not preselect the same item again.
                InitialItemID = 0;
            }

            base.OnEnable();
        }

        private void Reset()
        {
            // Auto-pick a token only when none was preset, for example through SetCurrency, or
            // when the last divide used up the selected token stack.
            _autoTokenInsert = _selectedCurrency == null;
            _selectedItem = null;
            Setup();
        }

        /// <summary>
        /// Each step reads the shared selection fields. SetupSwitchLocks must run before
        /// SetupPartOrGear because it can force _isDivideForParts to true, and that flag decides
        /// what the part/gear preview shows.
        /// </summary>
        private void Setup()
        {
            SetupButton();
            SetupSwitchLocks();
            SetupSelectedCurrency();
            SetupSelectedItem();
            SetupPartOrGear();
            SetupItemUpgradeCurrency();
            SetupReforgeCurrency();
            SetupTokensAmount();
            if (_gridForRecivedItems != null)
                _gridForRecivedItems.SortedReposition();
        }

        private void SetupTokensAmount()
        {
            if (_normalTokenCurrencyAmount != null)
            {
                GearItem item = GameMaster.World.Items.FindItemByTemplateId(GameMaster.World.Config.RenewLesserCurrencyId);
                // A token the player does not own shows as "0"; otherwise the amount goes through
                // BigNumberSymbolicated for a short display.
                _normalTokenCurrencyAmount.text = item == null ? "0" : StringFormatter.BigNumberSymbolicated(item.Amount);
            }

            if (_superTokenCurrencyAmount != null)
            {
                GearItem item = GameMaster.World.Items.FindItemByTemplateId(GameMaster.World.Config.RenewSuperiorCurrencyId);
                _superTokenCurrencyAmount.text = item == null ? "0" : StringFormatter.BigNumberSymbolicated(item.Amount);
            }
        }

        private void SetupSwitch()
        {
            // With no item selected both switches are off; with an item selected exactly one of
            // them is on, according to the mode flag.
            if (_gearSwitch != null && _gearSwitch.Destroyed() == false)
                _gearSwitch.Value = _selectedItem != null && _isDivideForParts == false;
            if (_partSwitch != null && _partSwitch.Destroyed() == false)
                _partSwitch.Value = _selectedItem != null && _isDivideForParts;
        }

        private void SetupSwitchLocks()
        {
            if (_gearSwitchLock != null && _gearSwitchLock.gameObject != null)
                _gearSwitchLock.gameObject.SetActive(_selectedItem == null || _selectedItem.Level <= 1);
            if (_partSwitchLock != null && _partSwitchLock.gameObject != null)
                _partSwitchLock.gameObject.SetActive(_selectedItem == null);
            // Forces parts mode whenever gear mode is locked, so a toggle in OnClickSwitch cannot
            // leave gear mode active for a level 1 item.
            if (_selectedItem == null || _selectedItem.Level <= 1)
                _isDivideForParts = true;
            SetupSwitch();
        }

        private void SetupButton()
        {
            // Divide is clickable only when both an item and a token are selected; OnClickDivide
            // checks both again anyway.
            _divideButton.IsEnabled = _selectedItem != null && _selectedCurrency != null;
            _divideButton.UpdateContent(Lexicon.GetByTextTag("T_PLACE_FORGE_DIVIDE"));
        }

        private void SetupSelectedCurrency()
        {
            // Guards against running on a destroyed component, since Setup can be reached from
            // popup callbacks after the panel is gone.
            if (this == null || this.Destroyed() || _renewCurrencyIconParent == null)
                return;

            QLItemIcon icon = GetIcon(_renewCurrencyIconParent, ref _spawnedRenewCurrencyIcon);
            if (icon == null)
            {
                _renewCurrencyIconParent.gameObject.Deactivate();
                return;
            }

            _renewCurrencyIconParent.gameObject.Activate();
            // Auto-pick happens only on the first Setup after Reset. Later Setup calls keep
            // whatever the player chose, including null.
            if (_autoTokenInsert)
            {
                _selectedCurrency = GetBestCurrency();
                _autoTokenInsert = false;
            }

            if (_selectedCurrency == null)
            {
                icon.gameObject.Deactivate();
                if (_emptyCurrencySlot != null)
                    _emptyCurrencySlot.gameObject.Activate();

                return;
            }

            if (_emptyCurrencySlot != null)
                _emptyCurrencySlot.gameObject.Deactivate();

            // Amount and level are stripped because the slot shows only which token type is
            // selected.
            var config = new QLItemIcon.Config
            {
                Item = _selectedCurrency,
                IconSize = (int) _renewCurrencyIconParent.sizeDelta.x,
                ColliderEnabled = false,
                ShowLevel = false,
                ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
            };

            icon.Set(config);
        }

        private void SetupSelectedItem()
        {
            if (this == null || this.Destroyed() || _itemIconParent == null)
                return;
            QLItemIcon icon = GetIcon(_itemIconParent, ref _spawnedItemIcon);
            // If no icon can be made, the empty-item placeholder is shown instead so the slot is
            // not left blank.
            if (icon == null)
            {
                GLog.Info("Icon is null in setup selected item");
                if (_emptyItemSlot != null)
                    _emptyItemSlot.gameObject.Activate();

                return;
            }

            if (_selectedItem == null)
            {
                icon.gameObject.Deactivate();
                if (_emptyItemSlot != null)
                    _emptyItemSlot.gameObject.Activate();

                return;
            }

            if (_emptyItemSlot != null)
                _emptyItemSlot.gameObject.Deactivate();

            var config = new QLItemIcon.Config
            {
                Item = _selectedItem,
                IconSize = (int)_itemIconParent.sizeDelta.x,
                ColliderEnabled = false,
                ShowLevel = false,
                ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
            };

            icon.Set(config);
        }

        private void SetupPartOrGear()
        {
            if (this == null || this.Destroyed())
                return;
            QLItemIcon icon = GetIcon(_partsIconParent, ref _spawnedPartsIcon);
            if (icon == null)
            {
                Log.Message(MessageType.Warning, "Can't get icon for part or gear in divide panel");
                return;
            }

            if (_selectedItem == null)
            {
                icon.transform.parent.gameObject.Deactivate();
                return;
            }

            GearItem item;
            if (_isDivideForParts)
            {
                // Parts mode previews the part template linked to the item's template. An item
                // with no such template hides the preview entirely.
                ItemTemplate partsTemplate = GameMaster.World.ItemTemplates.FindPartForTemplateID(_selectedItem.TemplateID);
                if (partsTemplate == null)
                {
                    icon.transform.parent.gameObject.Deactivate();
                    return;
                }

                // The number of parts scales with boost level. Example: PartsRequiredCount 5 and
                // BoostLevel 2 give 5 * (2 + 1) = 15 parts.
                int partsCountToCreate = partsTemplate.Data.PartsRequiredCount * (_selectedItem.BoostLevel + 1);
                item = GearItem.CreateItem(partsTemplate.ID, partsCountToCreate);
            }

            else
            {
                // Gear mode previews a one-unit copy reset to level 1, which is what OnClickDivide
                // adds to the reward in this mode.
                item = GearItem.CloneItemWithAmount(_selectedItem, 1);
                item.Data.Level = 1;
            }

            icon.transform.parent.gameObject.Activate();

            var config = new QLItemIcon.Config
            {
                Item = item,
                IconSize = (int)_renewCurrencyIconParent.sizeDelta.x,
                ColliderEnabled = false,
                ShowBoost = !_isDivideForParts,
                ShowLevel = !_isDivideForParts,
                ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected
            };

            icon.Set(config);
        }

        private void SetupItemUpgradeCurrency()
        {
            QLItemIcon icon = GetIcon(_itemUpgradeCurrencyIconParent, ref _spawnedItemUpgradeCurrencyIcon);
            if (icon == null)
                return;

            // The titanium preview is hidden unless a token is chosen and the item can be divided
            // and is above level 1.
            if (_selectedCurrency == null || _selectedItem == null || _selectedItem.IsAbleToDivide() == false || _selectedItem.Level <= 1)
            {
                icon.transform.parent.gameObject.Deactivate();
                return;
            }

            // The same Equations call feeds the reward in OnClickDivide, so the previewed amount
            // matches what is granted. A result of zero or less hides the slot.
            int receivedTitaniumAmount = Equations.ReceivedTitaniumAmountFromRenew(_selectedItem, _selectedCurrency);
            if (receivedTitaniumAmount <= 0)
            {
                icon.transform.parent.gameObject.Deactivate();
                return;
            }

            icon.transform.parent.gameObject.Activate();
            GearItem item = GearItem.CreateUpgradeCurrencyItemWithAmount(receivedTitaniumAmount);

            var config = new QLItemIcon.Config
            {
                Item = item,
                IconSize = (int)_renewCurrencyIconParent.sizeDelta.x,
                ColliderEnabled = false,
                ShowLevel = false,
                ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level
            };

            icon.Set(config);
        }

        private void SetupReforgeCurrency()
        {
            if (_reforgeCurrencyParent == null)
                return;

            QLItemIcon icon = GetIcon(_reforgeCurrencyParent, ref _spawnedReforgeCurrency);

            // Hidden when there is no reforge powder to return; otherwise it shows the amount from
            // the same Equations call that OnClickDivide uses.
            if (_selectedCurrency == null || _selectedItem == null || _selectedItem.IsAbleToDivide() == false || _selectedItem.ReforgePowderToReturn <= 0)
            {
                icon.transform.parent.gameObject.Deactivate();
                return;
            }
            icon.transform.parent.gameObject.Activate();
            int receivedReforgeCurrencyAmount = Equations.ReceivedReforgeCurrencyAmountFromRenew(_selectedItem, _selectedCurrency);
            GearItem item = GearItem.CreateItem(GameMaster.World.Config.ItemReforgeCurrencyTplId,receivedReforgeCurrencyAmount);

            var config = new QLItemIcon.Config
            {
                Item = item,
                IconSize = (int)_renewCurrencyIconParent.sizeDelta.x,
                ColliderEnabled = false,
                ShowLevel = false,
                ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level
            };

            icon.Set(config);
        }

        private void SetTokenItem(long id)
        {
            // Popup callback for the token slot. An ID no longer found in the hero's gear clears
            // the selection, and both paths refresh the whole panel.
            GearItem item = GameMaster.Hero.Gear.GetItem(id);
            if (item == null)
            {
                _selectedCurrency = null;
                Setup();
                return;
            }

            _selectedCurrency = item;
            Setup();
        }
        
        private void SetItemToRenew(long id)
        {
            GearItem item = GameMaster.Hero.Gear.GetItem(id);
            // Items that cannot be divided are rejected and clear the selection. An accepted item
            // starts in gear mode, although SetupSwitchLocks switches it to parts mode when its
            // level is 1 or below.
            if (item == null || item.IsAbleToDivide() == false)
            {
                _selectedItem = null;
                Setup();
                return;
            }

            _isDivideForParts = false;
            _selectedItem = item;
            Setup();
        }

        public void OnClickTokenSlot()
        {
            // Gathers the hero's renew tokens. With none, an alert is shown and no popup opens, so
            // the player gets feedback instead of an empty list.
            var ids = new HashSet<long>(GameMaster.World.Hero.Gear.GetForgeDivideCurrencies());
            if (ids.Count <= 0)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_RENEW_ALERT_DONT_HAVE_RENEW_CURRENCY, Lexicon.Get(LexiconTags.I_RENEW_CURRENCY_NAME));
                return;
            }

            QLHeroInventoryPopupBehaviour.Config cfg = new QLHeroInventoryPopupBehaviour.Config
            {
                OnItemSelectedAction = SetTokenItem,
                HowManyCanBeSelected = 1,
                CloseOnSelected = true,
                ItemsToChoose = ids
            };

            PopupManager.Instance.ShowPopup(PopupType.HeroInventory, cfg);
        }

        public void OnClicItemSlot()
        {
            QLSelectionListBehaviour.Tab[] tabs = new QLSelectionListBehaviour.Tab[3];

            // Inventory, collections and equipped items each get their own tab. The alert below
            // fires only when all three tabs are empty.
            tabs[0] = CreateInventoryTab(Lexicon.GetByTextTag("B_INVENTORY"), GameMaster.Hero.Gear.GetGearItemsToDivide());
            tabs[1] = CreateInventoryTab(Lexicon.GetByTextTag("B_COLLECTIONS"), GameMaster.Hero.Gear.GetCollectionItemsToDivide());
            tabs[2] = CreateInventoryTab(Lexicon.GetByTextTag("T_EQUIPPED"), GameMaster.Hero.Gear.GetEquippedItemsToDivide());

            if (tabs[0].ActiveItems.Count == 0 && tabs[1].ActiveItems.Count == 0 && tabs[2].ActiveItems.Count == 0)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_RENEW_ALERT_DONT_HAVE_ITEM_TO_RENEW);
                return;
            }

            QLHeroInventoryPopupBehaviour.Config cfg = new QLHeroInventoryPopupBehaviour.Config
            {
                OnItemSelectedAction = SetItemToRenew,
                HowManyCanBeSelected = 1,
                CloseOnSelected = true,
                ItemsToChoose = tabs[0].ActiveItems,
                ItemsNotActive = tabs[0].InactiveItems,
                Tabs = tabs,
                DivisibleFirst = true
            };

            PopupManager.Instance.ShowPopup(PopupType.HeroInventory, cfg);
        }

        /// <summary>
        /// ActiveItems holds every candidate ID, divisible or not. InactiveItems is the subset that
        /// cannot be divided, which the popup can show as unavailable.
        /// </summary>
        private QLSelectionListBehaviour.Tab CreateInventoryTab(string title, IEnumerable<GearItem> items) =>
            new QLSelectionListBehaviour.Tab
            {
                Title = title,
                ActiveItems = new HashSet<long>(items.Select(x => x.ID)),
                InactiveItems = new HashSet<long>(items.Where(x => !x.IsAbleToDivide()).Select(x => x.ID))
            };

        public void OnClickSwitch()
        {
            if (_selectedItem == null)
                return;

            // Items placed in a collection are held in gear mode and the player is told that parts
            // are not allowed. Other items simply toggle between the two modes.
            if (_selectedItem.GetEquipedOnCollectionType() != CollectionsType.Unknown)
            {
                _isDivideForParts = false;
                AlertManager.Instance.ShowAlert("I_CANNOT_DIVIDE_TO_PART_FROM_COLLECTION");
            }
            else
            {
                _isDivideForParts = _isDivideForParts == false;
            }

            // Only the locks and the part/gear preview are refreshed, because the other previews
            // do not depend on the mode. SetupSwitchLocks can undo the toggle: a level 1 item goes
            // back to parts mode.
            SetupSwitchLocks();
            SetupPartOrGear();
        }

        public void OnClickDivide()
        {
            if (_selectedCurrency == null || _selectedItem == null)
            {
                Log.Message(MessageType.Warning, "divide button should be inactive.");
                return;
            }
            if (_selectedItem.IsAbleToDivide() == false)
            {
                Log.Message(MessageType.Warning, "This item is not renewable." + "id :" + _selectedItem.ID);
                return;
            }
            // Only lesser and superior renew tokens are accepted as the token.
            if (_selectedCurrency.Effect != GearItem.ItemEffect.RenewTokenLesser &&
                _selectedCurrency.Effect != GearItem.ItemEffect.RenewTokenSuperior)
            {
                Log.Message(MessageType.Warning, "This item is not currency for renew " + "id: " + _selectedCurrency.ID);
                return;
            }

            // Reward amounts are computed while the item still has its current level, before
            // ResetItemStats or ChangeItemAmount change it below.
            Reward reward = DataObject<RewardData>.Create<Reward>(new RewardData());
            int receivedTitaniumAmount = Equations.ReceivedTitaniumAmountFromRenew(_selectedItem, _selectedCurrency);
            if (receivedTitaniumAmount > 0)
            {
                reward.Data.TemplateRewards[GameMaster.World.Config.ItemUpgradeCurrencyTplId] = receivedTitaniumAmount;
            }
            if (_isDivideForParts)
            {
                _selectedItem.GeneratePartsReward(ref reward);
            }
            else
            {
                GearItem item = GearItem.CloneItemWithAmount(_selectedItem, 1);
                // The reward copy has its ID cleared and its level set to 1, so it does not carry
                // the original item's ID or level.
                item.Data.Id = 0;
                item.Data.Level = 1;
                reward.AddCustomItem(item);
            }
            
            int receivedReforgeCurrencyAmount = Equations.ReceivedReforgeCurrencyAmountFromRenew(_selectedItem, _selectedCurrency);
            
            if (receivedReforgeCurrencyAmount > 0)
            {
                reward.Data.TemplateRewards[GameMaster.World.Config.ItemReforgeCurrencyTplId] = receivedReforgeCurrencyAmount;
            }

            // IDs are captured before the local changes because _selectedCurrency may be set to
            // null below, and the request still needs both IDs.
            long itemId = _selectedItem.ID;

            // Parts mode removes one unit of the item. Gear mode keeps the item and resets its
            // level to 1.
            if (_isDivideForParts)
                GameMaster.World.Items.ChangeItemAmount(_selectedItem, -1);
            else
                ResetItemStats(_selectedItem);

            long currencyId = _selectedCurrency.ID;
            // When ChangeItemAmount returns true the token selection is cleared, so the following
            // Reset auto-picks the next available token.
            if (GameMaster.World.Items.ChangeItemAmount(_selectedCurrency, -1))
                _selectedCurrency = null;
            
            reward.Show();

            // The request carries the mode flag as it was when the divide ran; Reset comes after
            // it and can change that flag.
            GameMaster.Network.SendRequest(new CraftingItemRenewRequest(itemId, currencyId, _isDivideForParts));
            Reset();
        }
        
        private GearItem GetBestCurrency()
        {
            // "Best" here means the first ID in the hero's list of divide currencies, so the
            // list's order decides the pick. An empty or null list returns null, and a missing
            // item is logged and returned as null.
            List<long> ids = GameMaster.Hero.Gear.GetForgeDivideCurrencies();
            if (ids == null || ids.Count <= 0)
            {
                return null;
            }

            GearItem currency = GameMaster.Hero.Gear.GetItem(ids[0]);
            if (currency == null)
            {
                Log.Message(MessageType.Warning, "currency item is null:, id : " + ids[0]);
            }

            return currency;
        }

        private void ResetItemStats(GearItem item)
        {
            item.Data.Level = 1;
            // The boost level is also reset to 1 when the mode flag says parts.
            if (_isDivideForParts)
                item.Data.BoostLevel = 1;
        }

        private QLItemIcon GetIcon(RectTransform parentforIcon, ref QLItemIcon itemIconBehaviour)
        {
            // A cached icon is reactivated and returned as is, because a previous Setup may have
            // deactivated it.
            if (itemIconBehaviour != null)
            {
                itemIconBehaviour.gameObject.Activate();
                return itemIconBehaviour;
            }

            if (parentforIcon == null)
                return null;

            QLItemIcon icon = ResourceLoader.CreateIcon(parentforIcon);
            if (icon == null)
                return null;

            // The new icon's local transform is zeroed so it sits exactly on its slot, whatever
            // transform the instantiation gave it.
            icon.transform.localPosition = Vector3.zero;
            icon.transform.localRotation = Quaternion.identity;
            icon.transform.localScale = Vector3.one;

            // Stored through the ref parameter so the caller's field caches the icon for later
            // calls.
            itemIconBehaviour = icon;

            return icon;
        }
    }
}
