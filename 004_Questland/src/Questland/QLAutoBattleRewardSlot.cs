/*
 * Fills one row of an auto-battle result list with the battle number, experience, gold and
 * item-upgrade currency, and then, if loot exists, with item icons. SetReward fills the numbers,
 * activates the row and leaves it in the "no loot" state. SetItemReward then either keeps that
 * state for a null list or shows icons. Icons are created lazily for each display index, kept in
 * _spawnedIcons and reused after being hidden on later calls.
 */
using Tornelia.Stone;
namespace Questland
{
    using Tornelia.Stone.Extensions;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;

    public class QLAutoBattleRewardSlot : ExtendedMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _battleNOLabel;
        [SerializeField]
        private TextMeshProUGUI _rewardsLabel;
        [SerializeField]
        private TextMeshProUGUI _noLootLabel;
        [SerializeField]
        private TextMeshProUGUI _expirenceValue;
        [SerializeField]
        private TextMeshProUGUI _goldValue;
        [SerializeField]
        private TextMeshProUGUI _itemUpgradeCurrency;
        [SerializeField]
        private RectTransform _iconContainer;

        /// <summary>
        /// Pixel size passed into every icon config built in SetItemReward.
        /// </summary>
        public int IconSize = 50;

        /// <summary>
        /// Pool keyed by display index; entries are never removed, so it grows to the largest
        /// number of icons requested.
        /// </summary>
        Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

        protected override void Awake()
        {
            ListenToEvents(new GameEventType[] { GameEventType.LocalizationChanged });
            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _rewardsLabel.text = Lexicon.Get(LexiconTags.T_REWARDS);
            _noLootLabel.text = Lexicon.Get(LexiconTags.I_NO_LOOT);

            base.UpdateLocalization();
        }

        public void SetReward(int battleNo, int exp, int gold, int currency)
        {
            // For example, battleNo 3 gives the localized battle label followed by ".3".
            _battleNOLabel.text = Lexicon.Get(LexiconTags.T_BATTLE_NO) + "." + battleNo;
            _expirenceValue.text = "x" + exp;
            _goldValue.text = "x" + gold;
            _itemUpgradeCurrency.text = "x" + currency;

            gameObject.SetActive(true);
            _noLootLabel.gameObject.SetActive(true);
            _iconContainer.gameObject.Deactivate();
        }

        public void SetItemReward(List<GearItem> items)
        {
            // Hides every pooled icon first, so icons from an earlier list do not stay visible.
            DisableAllRewardIcons();
            // Only null counts as no loot; an empty list hides the no-loot label and shows an
            // empty container.
            if(items == null)
            {
                this._noLootLabel.gameObject.Activate();
                this._iconContainer.gameObject.Deactivate();
                return;
            }

            this._noLootLabel.gameObject.Deactivate();
            this._iconContainer.gameObject.Activate();

            // Kept apart from i so that null items leave no gaps: for items [A, null, B], A and B
            // use icons 0 and 1.
            int iconIndex = 0;
            for (int i = 0, c = items.Count; i < c; i++)
            {
                QLItemIcon icon = this.GetIcon(iconIndex);
                // If an icon cannot be obtained, filling stops and the remaining items get no
                // icon.
                if (icon == null)
                {
                    GLog.Warning("Can't get icon");
                    return;
                }

                GearItem item = items[i];

                // The icon for this index was already fetched or created, and the next non-null
                // item reuses it.
                if (item == null)
                    continue;

                iconIndex++;
                var iconConfig = new QLItemIcon.Config
                {
                    Item = item,
                    IconSize = IconSize,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance
                        | QLItemIcon.RemovableElement.Price
                        | QLItemIcon.RemovableElement.Selected
                        | QLItemIcon.RemovableElement.Frame
                        | QLItemIcon.RemovableElement.Level
                        | QLItemIcon.RemovableElement.New
                        | QLItemIcon.RemovableElement.Stats
                };
                icon.Set(iconConfig);
            }
        }

        /// <summary>
        /// Returns the cached icon for the index or creates one under _iconContainer and stores it.
        /// </summary>
        private QLItemIcon GetIcon(int i)
        {
            QLItemIcon icon;
            if (_spawnedIcons.TryGetValue(i, out icon))
                return icon;

            icon = ResourceLoader.CreateIcon(_iconContainer);
            _spawnedIcons[i] = icon;

            return icon;
        }

        private void DisableAllRewardIcons()
        {
            foreach(var kv in _spawnedIcons.Each())
            {
                kv.Value.gameObject.Deactivate();
            }
        }
    }
}
