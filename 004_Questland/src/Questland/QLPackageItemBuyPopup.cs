/*
 * Extends the usable-item buy popup for package items. After the base setup, it fills a grid of
 * reward icons: gold first, gems next, then each contained item. It also sets a label saying
 * whether rewards are guaranteed or chance-based, and shows drop rates when the feature flag and
 * data allow. Icons are pooled by slot index. ResetIcons hides every pooled icon, and GetIcon
 * reactivates or creates the icon for one slot, so slots beyond the current reward count stay
 * hidden. The owned-amount display is left empty.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Questland
{
    public class QLPackageItemBuyPopup : QLUsableItemBuyPopup
    {
        [Header("Package Elements")]
        [SerializeField] private QLGrid _gridForRewards;
        [SerializeField] private TextMeshProUGUI _chanceToGetLabel;
        [SerializeField] private GameObject _iconsParent;
        
        [Header("Drop rates information")]
        [SerializeField] private UUIDropRateInfo _dropRateInfo;

        /// <summary>
        /// Pool of reward icons keyed by slot index. Entries persist across setups and are only
        /// hidden, not destroyed.
        /// </summary>
        private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            // The chance label is refreshed here too, because its text comes from the lexicon.
            SetupChanceToGetLabel();
            base.UpdateLocalization();
        }

        protected override void Setup()
        {
            base.Setup();
            SetupListOfPossibleItems();
            SetupChanceToGetLabel();
            SetupDropRates();
            // Grid repositioning runs last, after every slot has been filled.
            _gridForRewards.SortedReposition();
        }

        private void SetupChanceToGetLabel()
        {
            if (Item == null)
            {
                _chanceToGetLabel.text = string.Empty;
                return;
            }

            _chanceToGetLabel.text = Item.GuaranteedRewards
                ? Lexicon.GetByTextTag("I_GIFTBOX_POPUP_GUARANTEED_INFO")
                : Lexicon.GetByTextTag("I_GIFTBOX_POPUP_CHANCE_TO_GET_INFO");
        }

        /// <summary>
        /// Besides answering the question, this fills slot 0 with a gold icon of size 80 whose
        /// price, selection and level are hidden. It returns true only if the icon was set.
        /// </summary>
        private bool IsItemWithGold()
        {
            if (Item == null || Item.ContainingGold <= 0)
            {
                return false;
            }

            var icon = GetIcon(0);
            if (icon == null)
            {
                return false;
            }

            // The gold amount is wrapped in a generated gear item so the standard icon can display
            // it.
            var goldItem = GearItem.CreateGoldItem(Item.ContainingGold);
            var config = new QLItemIcon.Config
            {
                Item = goldItem,
                IconSize = 80,
                ColliderEnabled = false,
                ShowLevel = false,
                ElementsToRemove = QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected |
                                   QLItemIcon.RemovableElement.Level
            };
            icon.Set(config);
            return true;
        }

        /// <summary>
        /// Gems go in slot 1 after the gold icon, or in slot 0 when there is no gold.
        /// </summary>
        private bool IsItemWithPremium()
        {
            if (Item == null || Item.ContainingPremium <= 0)
            {
                return false;
            }

            var icon = GetIcon(Item.ContainingGold > 0 ? 1 : 0);
            if (icon == null)
            {
                return false;
            }

            var gemsItem = GearItem.CreateGemsItem(Item.ContainingPremium);
            var config = new QLItemIcon.Config
            {
                Item = gemsItem,
                IconSize = 80,
                ColliderEnabled = false,
                ShowLevel = false,
                ElementsToRemove = QLItemIcon.RemovableElement.Price |
                                   QLItemIcon.RemovableElement.Selected |
                                   QLItemIcon.RemovableElement.Level
            };
            icon.Set(config);
            return true;
        }

        private void SetupListOfPossibleItems()
        {
            ResetIcons();
            if (Item == null)
            {
                return;
            }

            var items = Item.GetItems();
            // Item icons start after the gold and gem slots. With both present they start at slot
            // 2, with gems only at slot 1, and with neither at slot 0.
            var iconsSetup = IsItemWithGold() ? 1 : 0;
            if (IsItemWithPremium())
            {
                iconsSetup++;
            }

            for (int i = 0, count = items.Count; i < count; i++)
            {
                var currentItem = items[i];

                // Null items and icons that fail to create are skipped without using up a slot
                // index.
                if (currentItem == null)
                {
                    continue;
                }

                var icon = GetIcon(iconsSetup);
                if (icon == null)
                {
                    continue;
                }

                var config = new QLItemIcon.Config
                {
                    Item = currentItem,
                    IconSize = 80,
                    ElementsToRemove = QLItemIcon.RemovableElement.Level
                };
                icon.Set(config);
                iconsSetup++;
            }
        }

        protected override void SetupOwnedAmount()
        {
            // package items dont' have owned amount;
        }

        private void SetupDropRates()
        {
            // When the global drop-rate flag is off, the info panel is hidden whatever the item
            // holds.
            if (!GameMaster.Flags.DropRates)
            {
                DisableDropRateInfo();
                return;
            }

            if (Item == null || Item.DropRates == null)
            {
                DisableDropRateInfo();
                return;
            }

            _dropRateInfo.Setup(Item.DropRates);
        }

        private void DisableDropRateInfo()
        {
            // Without an assigned drop-rate panel there is nothing to hide.
            if (_dropRateInfo == null)
            {
                return;
            }
            _dropRateInfo.gameObject.ChangeActive(false);
        }

        private void ResetIcons()
        {
            // Every pooled icon is hidden. Slots used by the next setup are shown again by
            // GetIcon.
            foreach (var existIcon in _spawnedIcons.Each())
            {
                existIcon.Value.gameObject.SetActive(false);
            }
        }

        private QLItemIcon GetIcon(int index)
        {
            // A key whose stored icon has been destroyed counts as missing, so a new icon is
            // created and replaces it.
            if (_spawnedIcons.ContainsKey(index) && _spawnedIcons[index] != null)
            {
                _spawnedIcons[index].gameObject.SetActive(true);
                return _spawnedIcons[index];
            }

            var icon = ResourceLoader.CreateIcon(_iconsParent.transform);

            if (icon == null)
            {
                Log.Message(MessageType.Error, "Item Icon Prefab is null");
                return null;
            }

            // The new icon is parented into the grid and given unit scale and zero position.
            _gridForRewards.AddChild(icon.transform);
            icon.transform.localScale = Vector3.one;
            icon.transform.localPosition = Vector3.zero;
            // The object is named by its zero-padded slot index, e.g. slot 5 becomes "005".
            icon.name = index.ToString("D3");

            var itemIcon = icon.GetComponent<QLItemIcon>();
            // If the created object lacks the icon component, it is not pooled and the caller
            // skips that slot.
            if (itemIcon == null)
            {
                Log.Message(MessageType.Warning, "spawned icon dont have correct behaviour");
                return null;
            }

            _spawnedIcons[index] = itemIcon;
            return itemIcon;
        }
    }
}
