/*
 * Shows a gear item's combined effects, meaning bonuses tied to other required items, and its
 * passive skill. SetItem stores the item, shows the plain effects container for items without a
 * passive or the skill container for items with one, fills the effect previews and sets the
 * compare dots. Each dot reports whether the required item is equipped, owned, or craftable from
 * collected parts. Glyph docking and hero inventory changes refresh the effect content, and
 * localization changes refresh the labels. ShowCombinedEffects opens a detail popup and guards
 * against opening it twice.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLItemBonusBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        protected List<TMPro.TextMeshProUGUI> _bonusesLabels;
        [SerializeField]
        private List<QLCombineBonusPreviewBehaviour> _combinedEffects;
        [SerializeField]
        protected CanvasGroup _combinedEffectsContainer;
        [SerializeField]
        protected CanvasGroup _combinedEffectSkillContainer;
        [SerializeField]
        private QLCombineBonusPreviewBehaviour _combinedEffectSkill;
        [SerializeField]
        private GameObject _bounsSetInSkillContainer;
        [SerializeField]
        private Sprite _bonusDotSprite;
        [SerializeField]
        private Sprite _bonusPartSprite;
        [SerializeField]
        private TMPro.TextMeshProUGUI _skillName;
        [SerializeField]
        private TMPro.TextMeshProUGUI _skillDescription;
        
        [HideInInspector]
        public bool CheckHideOnUpdate = true;

        protected GearItem _item;
        private bool _isOpeningEffectsPopup;

        protected override void Awake()
        {
            base.Awake();
            // Each preview gets the dot and part sprites once at startup, before any setup uses
            // them.
            foreach (var effect in _combinedEffects)
            {
                effect.SetupSprites(_bonusDotSprite, _bonusPartSprite);
            }

            if (_combinedEffectSkill != null)
            {
                _combinedEffectSkill.SetupSprites(_bonusDotSprite, _bonusPartSprite);
            }
        }

        protected override void OnEnable()
        {
            ListenToEvents(GameEventType.LocalizationChanged, GameEventType.GlyphDocked, GameEventType.HeroInventoryChanged);
            base.OnEnable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            // Only the effect content is refreshed here; the compare dots keep their state until
            // ShowCombineEffectsCompareDots is called again.
            if (gameEvent.Type == GameEventType.GlyphDocked || gameEvent.Type == GameEventType.HeroInventoryChanged)
            {
                SetCombinedEffects(_item);
                SetSkillEffect(_item);
            }

            if (gameEvent.Type == GameEventType.LocalizationChanged)
            {
                UpdateLocalization();
            }

            base.OnGameEvent(gameEvent);
        }

        protected override void UpdateLocalization()
        {
            for (int i = 0; i < _bonusesLabels.Count; i++)
            {
                var label = _bonusesLabels[i];
                // Unity's object truthiness check skips missing or destroyed labels.
                if (label)
                {
                    _bonusesLabels[i].text = Lexicon.Get(LexiconTags.T_BONUSES);
                }
            }

            base.UpdateLocalization();
        }

        public void SetItem(GearItem item)
        {
            _item = item;
            ShowEffectContainer(item);
            SetCombinedEffects(item);
            SetSkillEffect(item);
            ShowCombineEffectsCompareDots(item);
        }

        private void SetSkillEffect(GearItem item)
        {
            // Returns without changes when the item has no passive or any skill-related reference
            // is missing.
            if (item == null || !item.HasPassive || _skillName == null || _skillDescription == null || _combinedEffectSkillContainer == null || _combinedEffectSkill == null || _bounsSetInSkillContainer == null)
                return;
            
            _skillName.text = item.PassiveSkill.Name;
            _skillDescription.text = item.PassiveSkill.Description;
            
            var combinedEffects = item.GetCombinedEffects();

            // With no combined effects the skill container stops taking input, though its alpha is
            // left as set by ShowEffectContainer.
            if (combinedEffects.Count == 0)
            {
                _combinedEffectSkillContainer.interactable = false;
                _combinedEffectSkillContainer.blocksRaycasts = false;
            }
            
            // Only the first combined effect is shown in the skill container, and only when at
            // least one exists.
            _bounsSetInSkillContainer.gameObject.ChangeActive(combinedEffects.Count > 0);
            if (_bounsSetInSkillContainer.gameObject.activeSelf && combinedEffects.Count > 0)
            {
                _combinedEffectSkill.Setup(combinedEffects[0], item.ID);
            }
        }

        private void ShowEffectContainer(GearItem item)
        {
            if (_combinedEffectsContainer != null)
            {
                // The two containers are mutually exclusive based on HasPassive, and both are
                // hidden for a null item.
                var show = item != null && !item.HasPassive;
                SetEffectContainerActive(_combinedEffectsContainer, show);
            }

            if (_combinedEffectSkillContainer != null)
            {
                var show = item != null && item.HasPassive;
                SetEffectContainerActive(_combinedEffectSkillContainer, show);
            }
        }

        private void SetEffectContainerActive(CanvasGroup container, bool active)
        {
            // Hides through the CanvasGroup instead of deactivating the GameObject, so the object
            // stays active and keeps receiving events.
            container.alpha = active ? 1 : 0;
            container.interactable = active;
            container.blocksRaycasts = active;
        }
        
        private void SetCombinedEffects(GearItem item)
        {
            var combindedEffects = item?.GetCombinedEffects();
            // With no effects, the plain container is hidden and the previews are left as they
            // were.
            if (combindedEffects == null || combindedEffects.Count == 0)
            {
                if (_combinedEffectsContainer != null)
                    SetEffectContainerActive(_combinedEffectsContainer, false);
                return;
            }

            // Previews beyond the number of effects are deactivated. For example, 3 previews and 2
            // effects set up the first two and hide the third; effects beyond the preview count
            // are not shown.
            for (var i = 0; i < _combinedEffects.Count; i++)
            {
                if (i >= combindedEffects.Count)
                {
                    _combinedEffects[i].gameObject.Deactivate();
                }
                else
                {
                    _combinedEffects[i].gameObject.Activate();
                    _combinedEffects[i].Setup(combindedEffects[i], item.ID);
                }
            }
        }

        public void ShowCombineEffectsCompareDots(GearItem item)
        {
            var combindedEffects = item?.GetCombinedEffects();
            if (combindedEffects == null || combindedEffects.Count == 0)
                return;
            
            // The returned flags are indexed in parallel with combindedEffects, one for each
            // effect.
            var areItemsInAnySlot = GameMaster.Hero.Gear.AreItemsInAnySlot(combindedEffects);
            // For a passive item, the first required item of the first effect drives the skill
            // preview's dot.
            if (_item.HasPassive && combindedEffects[0].RequiredItems.Count > 0)
            {
                var combineItem = combindedEffects[0].RequiredItems[0];
                SetDot(_combinedEffectSkill, combineItem, areItemsInAnySlot[0]);
            }

            for (var i = 0; i < _combinedEffects.Count; i++)
            {
                if (i >= combindedEffects.Count)
                {
                    // Unused previews have their dots cleared.
                    _combinedEffects[i].SetupDot(false, false, false);
                    continue;
                }

                var combinedEffect = combindedEffects[i];
                // An effect with no required items keeps whatever dot state it had before.
                if (combinedEffect.RequiredItems.Count == 0)
                {
                    continue;
                }
                
                var itemForCompare = combinedEffect.RequiredItems[0];
                SetDot(_combinedEffects[i], itemForCompare, areItemsInAnySlot[i]);
            }
        }

        /// <summary>
        /// The checks run in order: an equipped item gives (true, true, false); a matching orb in
        /// the glyph inventory or an owned wearable gives (true, false, false); enough scheme parts
        /// to combine into the item gives (true, false, true); otherwise all flags are false. For
        /// example, a part with Amount 4 and PartsRequiredCount 5 does not count.
        /// </summary>
        private void SetDot(QLCombineBonusPreviewBehaviour effect, GearItem requiredItem, bool isItemInAnySlot)
        {
            if (isItemInAnySlot)
            {
                effect.SetupDot(true, true, false);
                return;
            }
                
            if (requiredItem.IsOrb)
            {

                var orbs = GameMaster.World.Items.GetInventoryItems(InventoryType.Glyphs);
                foreach (var orb in orbs)
                {
                    if (orb.TemplateID == requiredItem.TemplateID)
                    {
                        effect.SetupDot(true, false, false);
                        return;
                    }
                }
            }
            
            if (requiredItem.IsWearable())
            {
                var amount = GameMaster.World.Items.WearableAmount(requiredItem.TemplateID);
                if (amount > 0)
                {
                    effect.SetupDot(true, false, false);
                    return;
                }
                
                
                var parts = GameMaster.World.Items.GetInventoryItems(InventoryType.Schemes);
                foreach (var part in parts)
                {
                    if (part.ShardCombineItemTemplateID.HasValue)
                    {
                        // The part must combine into this exact template and have at least the
                        // required number of pieces.
                        if (part.ShardCombineItemTemplateID.Value == requiredItem.TemplateID && part.Amount >= part.PartsRequiredCount)
                        {
                            effect.SetupDot(true, false, true);
                            return;
                        }
                    }
                }
            }
            
            effect.SetupDot(false, false, false);
        }

        /// <summary>
        /// Clears the dot on every preview and on the skill preview when it exists.
        /// </summary>
        public void HideCombineEffectsCompareDots()
        {
            for (var i = 0; i < _combinedEffects.Count; i++)
            {
                _combinedEffects[i].SetupDot(false, false, false);
            }
            if (_combinedEffectSkill != null)
                _combinedEffectSkill.SetupDot(false, false, false);
        }

        public void ShowCombinedEffects()
        {
            // The flag blocks a second open until the callback passed to ShowPopup resets it.
            if (!_isOpeningEffectsPopup)
            {
                _isOpeningEffectsPopup = true;
                PopupManager.Instance.ShowPopup(PopupType.ItemCombinedEffects, _item, null, () => _isOpeningEffectsPopup = false);
            }
        }
    }
}
