/*
 * Runs the shop screen where the player picks several gear items at once and sells them for gold.
 * The list shows the hero's gear inventory in the order held in _sort. The base list's selection
 * and load hooks all refresh a selected-count label and a summed sell-price label. SellSelected
 * asks for confirmation; on confirm it removes the items, credits the gold, sends a sell request
 * and refreshes the list. A sort drop-down opens from OpenDropDown and closes when a sort is
 * picked, when OpenDropDown is called again, or when any touch is made after it has been open for
 * a frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLShopSellInventoryBehaviour : QLItemsListBehaviour {
        private const string TAG_B_SELL                                = "B_SELL";
        private const string TAG_B_RARITY                              = "B_RARITY";
        private const string TAG_B_PRICE                               = "B_PRICE";
        private const string TAG_B_LEVEL                               = "B_LEVEL";
        private const string TAG_B_TYPE                                = "B_TYPE";
        private const string TAG_B_CANCEL                              = "B_CANCEL";
        private const string TAG_B_SELL_SELECTED                       = "B_SELL_SELECTED";
        private const string TAG_T_STAGE                               = "T_STAGE";
        private const string TAG_T_ITEM                                = "T_ITEM";
        private const string TAG_T_ITEMS                               = "T_ITEMS";

        private const string TAG_I_AMOUNT                              = "I_AMOUNT";
        private const string TAG_I_ITEM_SHOP_SELL_GEAR                 = "I_ITEM_SHOP_SELL_GEAR";
        private const string TAG_I_SELECTED_ITEMS                      = "I_SELECTED_ITEMS";
        private const string TAG_I_SELL_ITEM_POPUP_DO_YOU_WANT_TO_SELL = "I_SELL_ITEM_POPUP_DO_YOU_WANT_TO_SELL";
        private const string TAG_I_ORDER_BY                            = "I_ORDER_BY";

        [SerializeField]
        private TextMeshProUGUI _popupTitle;
        [SerializeField]
        private TextMeshProUGUI _selectedItems;
        [SerializeField]
        private TextMeshProUGUI _rarity;
        [SerializeField]
        private TextMeshProUGUI _price;
        [SerializeField]
        private TextMeshProUGUI _level;
        [SerializeField]
        private TextMeshProUGUI _type;
        [SerializeField]
        private TextMeshProUGUI _orderBy;
        [SerializeField]
        private TextMeshProUGUI _amount;
        [SerializeField]
        private QLButtonLoader _buttonSell;

        [SerializeField]
        private List<Button>   _orderButtons;
        [SerializeField]
        private Button _sortButton;
        [SerializeField]
        private RectTransform _dropDown;
        [SerializeField]
        private Image _arrowUp;
        [SerializeField]
        private Image _arrowDown;
        [SerializeField]
        private Color _selectedColor;
        [SerializeField]
        private Color _unselectedColor;
        [SerializeField]
        private TextMeshProUGUI _sortText;
        [SerializeField]
        private TextMeshProUGUI _selectedItemsCount;
        [SerializeField]
        private TextMeshProUGUI _selectedItemsSellPrice;

        /// <summary>
        /// Set while CloseDropDownInTime is waiting, so repeated touches during the delay start no
        /// second coroutine.
        /// </summary>
        private bool _dropDownIsClosing;
        /// <summary>
        /// Marks that the drop-down has been seen open for at least one Update; only
        /// CloseDropDownInTime resets it.
        /// </summary>
        private bool _dropDownOpened;
        /// <summary>
        /// Holds the enum's zero value until ChangeSorting sets it; GetItemsToShow and SetSortLabel
        /// both read it.
        /// </summary>
        private InventorySort  _sort;

        /// <summary>
        /// Does nothing when nothing is selected. The gold total is summed from the selected items
        /// when the alert opens, not recomputed when the player confirms.
        /// </summary>
        public void SellSelected() {
            if (SelectedItems == null || SelectedItems.Count == 0) {
                return;
            }

            // For example, three selected items selling for 10, 20 and 30 give 60, and the message
            // uses the plural item tag.
            int totalGoldPrice = 0;
            // Summed from the items, since the label may show the total in symbolic form.
            foreach (GearItem item in AllItems.Each()) {
                if (SelectedItems.Contains(item.ID)) {
                    totalGoldPrice += item.SellPrice;
                }
            }

            AlertInfo alert = new AlertInfo {
                Title = Lexicon.GetByTextTag(TAG_B_SELL),
                Message = Lexicon.GetByTextTag(
                    TAG_I_SELL_ITEM_POPUP_DO_YOU_WANT_TO_SELL, 
                    SelectedItems.Count, 
                    SelectedItems.Count == 1
                        ? Lexicon.GetByTextTag(TAG_T_ITEM)
                        : Lexicon.GetByTextTag(TAG_T_ITEMS),
                    _selectedItemsSellPrice.text
                ),
                Type          = AlertType.Info,
                ButtonColors  = new[] { PaletteColors.Button_Critical, PaletteColors.Button_Cancel },
                Buttons       = new[] { Lexicon.GetByTextTag(TAG_B_SELL), Lexicon.GetByTextTag(TAG_B_CANCEL) },
                AlertDelegate = (button) => {
                    // Only the first button, Sell, goes on; Cancel or any other result leaves
                    // inventory and gold unchanged.
                    if (button != AlertButtonType.Button1) return;
                    
                    foreach (long itemId in SelectedItems.Each()) {
                        GameMaster.World.Items.RemoveItem(itemId);
                    }

                    GameMaster.Hero.Data.MoneyBasic += totalGoldPrice;
                    // The request is built from SelectedItems before ClearSelectedItems runs
                    // below.
                    GameMaster.Network.SendRequest(new ShopSellRequest(SelectedItems), null);

                    ClearSelectedItems();
                    // Reloads from the hero's gear after the removals, so sold items drop out of
                    // the list before the labels are recounted.
                    SetInventoryItems(false);
                    UpdateLabels();
                }
            };

            GameMaster.Alerts.AddAlert(alert);
        }


        /// <summary>
        /// Works as a toggle: a second call while the drop-down is visible closes it.
        /// </summary>
        public void OpenDropDown() {
            bool opened = _dropDown.gameObject.activeSelf;

            if (opened) {
                CloseDropDown();
            } else {
                for (int i = 0; i < _orderButtons.Count; i++) {
                    Button button = _orderButtons[i];
                    var dropDownSort = button.GetComponent<QLDropDownSort>();

                    // The entry for the active sort is disabled and coloured as selected, so the
                    // current order cannot be picked again.
                    bool isSelected = dropDownSort.Sort == _sort;
                    button.enabled = !isSelected;
                    dropDownSort.Title.color = isSelected ? _selectedColor : _unselectedColor;
                }

                _arrowDown.gameObject.SetActive(false);
                _arrowUp.gameObject.SetActive(true);
                _dropDown.gameObject.SetActive(true);
                // The sort button stays disabled while the list is open; CloseDropDown enables it
                // again.
                _sortButton.enabled = false;
                _sortText.color = _selectedColor; 
            }
        }

        /// <summary>
        /// Order matters: _sort is set first because both the label and GetItemsToShow read it.
        /// </summary>
        public void ChangeSorting(InventorySort sort) {
            _sort = sort;
            CloseDropDown();
            SetSortLabel();
            SetInventoryItems();
        }

        public void CloseDropDown() {
            // Returns early when the drop-down is already hidden, so calling it twice is harmless.
            if(!_dropDown.gameObject.activeSelf) return;

            _sortButton.enabled = true;
            _sortText.color = _unselectedColor;
            _dropDown.gameObject.SetActive(false);
            _arrowDown.gameObject.SetActive(true);
            _arrowUp.gameObject.SetActive(false);
        }

        protected override void OnEnable() {
            // The state is set before base.OnEnable runs, so the base list starts in
            // multi-selection.
            CurrentState = InventoryState.MutliSelection;
            UpdateLabels();
            base.OnEnable();
        }

        protected void Update() {
            var dropDown = _dropDown.gameObject;

            // The first frame the drop-down is seen active only sets the flag, so the touch that
            // opened it does not also close it.
            if (dropDown.activeSelf && !_dropDownOpened) {
                _dropDownOpened = true;
            } else if (dropDown.activeSelf
                       && _dropDownOpened
                       && GestureRecognizer.IsAnyTouch()
                       && !_dropDownIsClosing) {
                // On any later touch, the drop-down is closed 0.1 seconds afterwards rather than
                // in the same frame.
                StartCoroutine(CloseDropDownInTime());
            }
        }

        protected override void UpdateLocalization() {
            _popupTitle.text = Lexicon.GetByTextTag(TAG_I_ITEM_SHOP_SELL_GEAR);
            _selectedItems.text = Lexicon.GetByTextTag(TAG_I_SELECTED_ITEMS);
            _rarity.text = Lexicon.GetByTextTag(TAG_B_RARITY);
            _price.text = Lexicon.GetByTextTag(TAG_B_PRICE);
            _level.text = Lexicon.GetByTextTag(TAG_B_LEVEL);
            _type.text = Lexicon.GetByTextTag(TAG_B_TYPE);
            _orderBy.text = Lexicon.GetByTextTag(TAG_I_ORDER_BY);
            _amount.text = Lexicon.GetByTextTag(TAG_I_AMOUNT);
            _buttonSell.UpdateContent(Lexicon.GetByTextTag(TAG_B_SELL_SELECTED));
            
            // Recomputed here so the sort label follows a change of language.
            SetSortLabel();

            base.UpdateLocalization();
        }

        private void UpdateLabels() {
            _selectedItemsCount.text = string.Format("{0}/{1}", SelectedItems.Count, AllItems.Count);

            // With nothing selected the price label shows a plain "0" and no sum is taken.
            if (SelectedItems == null || SelectedItems.Count == 0) {
                _selectedItemsSellPrice.text = "0";
            } else {
                int sumSellPrice = 0;

                foreach (GearItem item in AllItems.Each()) {
                    if (SelectedItems.Contains(item.ID)) {
                        sumSellPrice += item.SellPrice;
                    }
                }

                // The total is shown in symbolicated form.
                _selectedItemsSellPrice.text = sumSellPrice.BigNumberSymbolicated();
            }
        }

        protected override void OnItemsLoaded() {
            UpdateLabels();
        }

        protected override void AddedItemToSelection(long id) {
            UpdateLabels();
        }

        protected override void RemovedItemFromSelection(long id) {
            UpdateLabels();
        }

        /// <summary>
        /// Left empty, so this screen shows no item info.
        /// </summary>
        protected override void ShowItemInfo(long id) { }

        /// <summary>
        /// A sort change reported by the base list goes through the same path as a pick from the
        /// drop-down.
        /// </summary>
        protected override void SortTypeChanged(InventorySort sortType) {
            ChangeSorting(sortType);
        }

        protected override List<GearItem> GetItemsToShow() {
            // Only Gear-type inventory items are offered for sale, in the order held in _sort.
            return GameMaster.Hero.Gear.GetInventoryItemsByType(InventoryType.Gear, _sort);
        }

        private IEnumerator CloseDropDownInTime() {
            _dropDownIsClosing = true;
            yield return new WaitForSeconds(0.1f);
            // The flag is cleared before CloseDropDown, so the next opening starts with a fresh
            // first-frame check in Update.
            _dropDownOpened = false;
            CloseDropDown();
            _dropDownIsClosing = false;
        }

        private void SetSortLabel() {
            // There is no default case: any other sort value leaves the label text unchanged.
            switch (_sort) {
            case InventorySort.Rarity:
                _sortText.text = Lexicon.GetByTextTag(TAG_B_RARITY);
                break;
            case InventorySort.Price:
                _sortText.text = Lexicon.GetByTextTag(TAG_B_PRICE);
                break;
            case InventorySort.Level:
                _sortText.text = Lexicon.GetByTextTag(TAG_B_LEVEL);
                break;
            case InventorySort.Type:
                _sortText.text = Lexicon.GetByTextTag(TAG_B_TYPE);
                break;
            case InventorySort.EnhanceLevel:
                // EnhanceLevel uses the stage text tag rather than a label of its own.
                _sortText.text = Lexicon.GetByTextTag(TAG_T_STAGE);
                break;
            }
        }
    }
}
