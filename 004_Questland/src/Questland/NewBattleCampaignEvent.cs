/*
 * Panel for battle campaign sub-events, with a button that opens the battle map. After the base
 * setup, Setup runs three type-gated steps, and each returns at once unless the sub-event type
 * matches. BattleLoot fills item previews, BattleGold shows a gold icon in the first slot, and the
 * experience, gold and upgrade currency types show a percentage bonus. Icons are cached by slot
 * index in one dictionary. The gold path and the loot path both use slot 0, but only one of them
 * runs for a given type.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland 
{
    public class NewBattleCampaignEvent : QLNewSubEventBehaviour
    {

        [SerializeField]
        List<RectTransform> _iconParents = null;

        [SerializeField]
        int _itemIconSize = 75;

        [SerializeField]
        TextMeshProUGUI _modyfierLabel = null;

        [SerializeField]
        QLButtonLoader _buttonGo = null;

        readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

        protected override void UpdateLocalization()
        {
            _buttonGo.UpdateContent(Lexicon.Get(LexiconTags.B_GO_TO_CAMPAIGN).ToUpper());
            base.UpdateLocalization();
        }

        public void OnClickGoToCampaignButton()
        {
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BattleMap);
        }

        public override void Setup(SubEvent subEvent)
        {
            base.Setup(subEvent);

            SetupBattleLootItemsPreview();
            SetupBattleLootGoldItemIcon();
            SetupModyfierLabel();
        }

        void SetupBattleLootGoldItemIcon()
        {
            // Only BattleGold shows the gold icon. It always uses the first parent slot.
            if (SubEventType != SubeventType.BattleGold)
            {
                return;
            }

            QLItemIcon icon = null;

            // The icon is created once and reused. If creation returned null, a null is cached and
            // the warning below repeats on later calls.
            if (!_spawnedIcons.TryGetValue(0, out icon))
            {
                _spawnedIcons[0] = ResourceLoader.CreateIcon(_iconParents[0]);
                icon = _spawnedIcons[0];
            }

            if (icon == null)
            {
                Log.Message(MessageType.Warning, "created icon behaviour is null");
                return;
            }

            // A gold item with amount 0, shown with ForceAmount -1 and no collider, so it is a
            // plain picture.
            GearItem goldItem = GearItem.CreateGoldItem(0);

            icon.Set(new QLItemIcon.Config()
            {
                Item = goldItem,
                IconSize = _itemIconSize,
                ForceAmount = -1,
                ColliderEnabled = false,
            });
        }

        void SetupBattleLootItemsPreview()
        {
            if (SubEventType != SubeventType.BattleLoot)
            {
                return;
            }

            // Every slot is hidden first, so an empty or missing loot list leaves nothing visible.
            foreach (var parent in _iconParents.Each())
            {
                parent.gameObject.SetActive(false);
            }

            var allItemsPreview = SubEvent.BattleLoot;
            
            if (allItemsPreview == null)
            {
                return;
            }
            
            int itemsCount = allItemsPreview.Count;
            int maxParentsCount = _iconParents.Count;

            // Only the first min(loot count, slot count) slots are shown. With 3 items and 5
            // slots, slots 3 and 4 stay hidden and extra items are not shown.
            for (int i = 0; i < maxParentsCount; i++)
            {
                if (i >= itemsCount)
                {
                    _iconParents[i].gameObject.Deactivate();
                    continue;
                }

                QLItemIcon icon = GetIcon(i);
                if (icon == null)
                {
                    _iconParents[i].gameObject.Deactivate();
                    continue;
                }

                _iconParents[i].gameObject.Activate();

                GearItem item = allItemsPreview[i];

                icon.Set(new QLItemIcon.Config()
                {
                    Item = item,

                    IconSize = _itemIconSize,
                    ForceAmount = -1,
                    ColliderEnabled = true,

                    ShowBoost = false,
                    ShowEnhance = false,
                    ShowLevel = false,
                   
                    OnItemSelected = (id) => { if (item != null) { item.ShowPopup(); } },
                });
            }
        }

        QLItemIcon GetIcon(int index)
        {
            if (_spawnedIcons.ContainsKey(index) && _spawnedIcons[index] != null)
            {
                // Cached icons are reactivated, since their object may have been hidden on an
                // earlier pass.
                _spawnedIcons[index].gameObject.Activate();
                return _spawnedIcons[index];
            }

            if (_iconParents.Count <= index)
            {
                Log.Message(MessageType.Error, "too small amount of parents");
                return null;
            }

            QLItemIcon icon = ResourceLoader.CreateIcon(_iconParents[index]);

            if (icon == null)
            {
                return null;
            }

            _spawnedIcons[index] = icon;
            return icon;
        }

        void SetupModyfierLabel()
        {
            if (SubEventType != SubeventType.BattleExperience
                && SubEventType != SubeventType.BattleGold
                && SubEventType != SubeventType.BattleItemUpgradeCurrency)
            {
                return;
            }

            // The fractional modifier becomes a rounded percentage: 0.153 gives 15.3, which rounds
            // to "+15%".
            _modyfierLabel.text = $"+{Mathf.RoundToInt(SubEvent.ModifierValue * 100)}%";
        }
    }
}
