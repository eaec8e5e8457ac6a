/*
 * Fills the panel for one selected gear item and plays per-stat animations for a reforge result
 * and for saving it. The panel shows the item's name, quality, base stats, reforge bonuses, free
 * reforge points and slot icon. SetupItem stores the item and two finish callbacks, then runs
 * every Setup* step. A ReforgeResult comes in through AnimateReforge or a ReforgeResult game event
 * and is kept in _result. AnimateReforge and AnimateSave trigger one animator per changed stat and
 * count them; the public per-stat handlers refresh that stat's text and count down, and at zero
 * the matching callback runs. Index 0 to 3 of every per-stat list stands for Health, Attack,
 * Defence and Magic.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLSelectedReforgeItemBehaviour : ExtendedMonoBehaviour {
        /// <summary>
        /// Trigger names set on the animators in _reforgeAnimator; they must match the trigger
        /// parameters in those animators' controllers for the animations to start.
        /// </summary>
        private const string ANIMATOR_TAG_SAVE_ANIMATION = "Save";
        private const string ANIMATOR_TAG_REFORGE_ANIMATION = "Reforge";
        private const string ANIMATOR_TAG_REFORGE_RESET = "Reset";

        [SerializeField]
        private Transform _bigIconParent = default;

        [SerializeField]
        private TextMeshProUGUI _itemName = default;
        [SerializeField]
        private TextMeshProUGUI _quality = default;
        [SerializeField]
        private TextMeshProUGUI _gearReforgePoints = default;
        [SerializeField]
        private UUITextMeshProColorPalette _qualityColorPallete = default;
        [SerializeField]
        private List<QLSelectedReforgeItemStatsRow> _statsBase = default;
        [SerializeField]
        private List<TextMeshProUGUI> _reforgeStats = default;
        [SerializeField]
        private List<TextMeshProUGUI> _newReforgeStats = default;

        /// <summary>
        /// SetupItemSlot activates entries 0 to 9 by equip slot, so the list needs ten icons in the
        /// order that switch expects.
        /// </summary>
        [SerializeField]
        private List<GameObject> _itemSlotIcons = default;
        /// <summary>
        /// Parallel to _newReforgeStats: SetupDifferenceStats loops over this list's count and uses
        /// each index in both lists, so _newReforgeStats needs at least as many entries. Only
        /// indices 0 to 3 map to a stat; any further arrow is hidden.
        /// </summary>
        [SerializeField]
        private List<Image> _arrows = default;
        /// <summary>
        /// Four animators, one per stat, shared by the reforge and the save animations.
        /// </summary>
        [SerializeField]
        private List<Animator> _reforgeAnimator = default;
        [SerializeField]
        private Color _reforgeStatsColor = default;
        [SerializeField]
        private Color _greenColor = default;
        [SerializeField]
        private Color _redColor = default;

        private GearItem _currentItem = default;
        private List<CombinedEffect> _currentItemEffects = default;
        /// <summary>
        /// Set by AnimateReforge or a ReforgeResult game event and cleared by ClearOldResult.
        /// SetupDifferenceStats, SetupStatAfterReforge and AnimateSave read it.
        /// </summary>
        private ReforgeResult _result = default;

        private Action _onReforgeAnimationFinished = default;
        private Action _onSaveAnimationFinished = default;
        /// <summary>
        /// Counts animations that have been started but not yet reported back through a handler;
        /// see CheckReforgeAnimationCounter.
        /// </summary>
        private int _reforgeAnimationsCounter = default;
        private int _saveAnimationsCounter = default;

        /// <summary>
        /// Created on the first SetupItem and reused for every later item.
        /// </summary>
        private QlItemIconBig _bigItemIcon;

        protected override void OnGameEvent(GameEvent gameEvent) {
            if(gameEvent.Type.Equals(GameEventType.ReforgeResult)) {
                // The as cast gives null when the parameter is not a ReforgeResult, which clears
                // the stored result.
                _result = gameEvent.Parameter as ReforgeResult;
            }
            base.OnGameEvent(gameEvent);
        }

        public void AnimateReforge(ReforgeResult result) {
            // A changed stat plays Reforge and adds one to the counter; an unchanged stat plays
            // Reset. Example: Health 120 to 150 and Magic 40 to 35, with the rest unchanged,
            // leaves the counter at 2, so the finished callback waits for two handlers. If nothing
            // changed, the check below runs the callback at once.
            _result = result;
            SetupReforgeAnimation(_result.GetStatBeforeReforge(GearItem.StatType.Health), _result.GetStatAfterReforge(GearItem.StatType.Health), _reforgeAnimator[0]);
            SetupReforgeAnimation(_result.GetStatBeforeReforge(GearItem.StatType.Attack), _result.GetStatAfterReforge(GearItem.StatType.Attack), _reforgeAnimator[1]);
            SetupReforgeAnimation(_result.GetStatBeforeReforge(GearItem.StatType.Defence), _result.GetStatAfterReforge(GearItem.StatType.Defence), _reforgeAnimator[2]);
            SetupReforgeAnimation(_result.GetStatBeforeReforge(GearItem.StatType.Magic), _result.GetStatAfterReforge(GearItem.StatType.Magic), _reforgeAnimator[3]);
            CheckReforgeAnimationCounter();
        }

        private void SetupReforgeAnimation(int before, int after, Animator animator) {
            if(after != before) {
                animator.SetTrigger(ANIMATOR_TAG_REFORGE_ANIMATION);
                _reforgeAnimationsCounter++;
            } else {
                animator.SetTrigger(ANIMATOR_TAG_REFORGE_RESET);
            }
        }

        private void SetupSaveAnimation(int before, int after, Animator animator) {
            // Unlike the reforge setup, an unchanged stat gets no trigger here, so its animator
            // stays in whatever state the reforge step left it.
            if(after != before) {
                animator.SetTrigger(ANIMATOR_TAG_SAVE_ANIMATION);
                _saveAnimationsCounter++;
            }
        }

        /// <summary>
        /// Clears item, effects and result, and resets every animator. The reforge points text is
        /// emptied because the item is now null; the other texts keep their content until the next
        /// SetupItem.
        /// </summary>
        public void ClearOldResult() {
            _currentItem = null;
            _currentItemEffects = null;
            _result = null;
            for(int i = 0, cnt = _reforgeAnimator.Count; i < cnt; i++) {
                _reforgeAnimator[i].SetTrigger(ANIMATOR_TAG_REFORGE_RESET);
            }
            SetupGearReforgePoints();
        }

        public void AnimateSave() {
            if(_result == null) {
                Log.Message(MessageType.Warning, " Trying to start save animation but result is null so there is nothing to save");
                return;
            }
            SetupSaveAnimation(_result.GetStatBeforeReforge(GearItem.StatType.Health), _result.GetStatAfterReforge(GearItem.StatType.Health), _reforgeAnimator[0]);
            SetupSaveAnimation(_result.GetStatBeforeReforge(GearItem.StatType.Attack), _result.GetStatAfterReforge(GearItem.StatType.Attack), _reforgeAnimator[1]);
            SetupSaveAnimation(_result.GetStatBeforeReforge(GearItem.StatType.Defence), _result.GetStatAfterReforge(GearItem.StatType.Defence), _reforgeAnimator[2]);
            SetupSaveAnimation(_result.GetStatBeforeReforge(GearItem.StatType.Magic), _result.GetStatAfterReforge(GearItem.StatType.Magic), _reforgeAnimator[3]);
            CheckSaveAnimationCounter();
        }

        public void SetupItem(GearItem item, Action onReforgeAnimationFinished, Action onSaveAnimationFinished) {
            _currentItem = item;
            // A null item gets an empty effects list rather than null; each Setup* step below
            // handles the null item on its own.
            _currentItemEffects = item == null ? new List<CombinedEffect>() : item.GetCombinedEffects();
            _onReforgeAnimationFinished = onReforgeAnimationFinished;
            _onSaveAnimationFinished = onSaveAnimationFinished;

            if(_bigItemIcon == null) {
                _bigItemIcon = ResourceLoader.CreateBigIcon(_bigIconParent);
            }

            // If creating the icon gave null, the icon is skipped and the texts are still filled.
            if(_bigItemIcon != null) {
                _bigItemIcon.SetItem(_currentItem, true, null, false);
                _bigItemIcon.SetDepth(1);
            }

            SetupNameAndBoost();
            SetupBaseStats();
            SetupReforgeStats();
            // SetupItem does not reset _result, so a result kept from earlier still drives the
            // arrows for this item unless ClearOldResult ran first.
            SetupDifferenceStats();
            SetupQuality();
            SetupItemSlot();
            SetupGearReforgePoints();
        }

        private void SetupItemSlot() {
            // All icons are hidden first, so at most one is shown; a slot not named in the switch
            // leaves them all hidden.
            for(int i = 0, cnt = _itemSlotIcons.Count; i < cnt; i++) {
                _itemSlotIcons[i].Deactivate();
            }
            if(_currentItem == null) {
                return;
            }
            switch(_currentItem.Slot) {
                case GearItem.EquipSlot.Head:
                _itemSlotIcons[3].Activate();
                break;
                case GearItem.EquipSlot.Chest:
                _itemSlotIcons[0].Activate();
                break;
                case GearItem.EquipSlot.Hands:
                _itemSlotIcons[2].Activate();
                break;
                case GearItem.EquipSlot.Legs:
                _itemSlotIcons[7].Activate();
                break;
                case GearItem.EquipSlot.Ring:
                _itemSlotIcons[6].Activate();
                break;
                case GearItem.EquipSlot.Amulet:
                _itemSlotIcons[1].Activate();
                break;
                case GearItem.EquipSlot.MainHand:
                _itemSlotIcons[4].Activate();
                break;
                case GearItem.EquipSlot.OffHand:
                _itemSlotIcons[5].Activate();
                break;
                case GearItem.EquipSlot.Pet:
                _itemSlotIcons[9].Activate();
                break;
                case GearItem.EquipSlot.Talisman:
                _itemSlotIcons[8].Activate();
                break;
            }
        }

        private void SetupQuality() {
            if(_currentItem == null) {
                _quality.text = string.Empty;
                return;
            }
            _quality.text = Lexicon.GetItemQuality(_currentItem.Quality);
            _qualityColorPallete.ColorIndex = _currentItem.GetQualityColorIndex();
            _qualityColorPallete.updateColor();
        }

        private void SetupDifferenceStats() {
            // With no result, every arrow container is hidden and every difference text is
            // emptied.
            if(_result == null) {
                for(int i = 0, cnt = _arrows.Count; i < cnt; i++) {
                    _arrows[i].transform.parent.gameObject.Deactivate();
                }
                for(int i = 0, cnt = _newReforgeStats.Count; i < cnt; i++) {
                    _newReforgeStats[i].text = string.Empty;
                }
                return;
            }
            for(int i = 0, cnt = _arrows.Count; i < cnt; i++) {
                GearItem.StatType statType = GearItem.StatType.Unknown;
                // Indices above 3 keep Unknown, which SetupStatAfterReforge treats as hidden.
                switch(i) {
                    case 0:
                    statType = GearItem.StatType.Health;
                    break;
                    case 1:
                    statType = GearItem.StatType.Attack;
                    break;
                    case 2:
                    statType = GearItem.StatType.Defence;
                    break;
                    case 3:
                    statType = GearItem.StatType.Magic;
                    break;
                }

                SetupStatAfterReforge(statType, i);
            }
           
        }

        private void SetupStatAfterReforge(GearItem.StatType currentStat, int currentIndex) {
            // Shown only for a known stat whose value changed; otherwise the arrow's parent is
            // hidden and the text emptied.
            if(_result != null && _result.GetStatBeforeReforge(currentStat) != _result.GetStatAfterReforge(currentStat) && currentStat != GearItem.StatType.Unknown) {
                // Example: before 120, after 150 gives green, scale (1,1,1) and "+" followed by
                // StatNumber(30). Before 150, after 120 gives red, scale (-1,-1,-1), which flips
                // the arrow on every axis, and StatNumber(-30) with no prefix added.
                bool isBetter = _result.GetStatBeforeReforge(currentStat) < _result.GetStatAfterReforge(currentStat);
                Color color = isBetter ? _greenColor : _redColor;
                Vector3 scale = Vector3.one;
                scale *= isBetter ? 1 : -1;
                _arrows[currentIndex].transform.localScale = scale;
                _arrows[currentIndex].color = color;
                _newReforgeStats[currentIndex].text = (isBetter ? "+" : string.Empty) + StringFormatter.StatNumber(_result.GetStatAfterReforge(currentStat) - _result.GetStatBeforeReforge(currentStat), false);
                _newReforgeStats[currentIndex].color = color;
                _arrows[currentIndex].transform.parent.gameObject.Activate();
            } else {
                _arrows[currentIndex].transform.parent.gameObject.Deactivate();
                _newReforgeStats[currentIndex].text = string.Empty;
            }
        }

        private void SetupNameAndBoost() {
            if(_currentItem == null) {
                _itemName.text = string.Empty;
                return;
            }
            // Example: name "Sword" with BoostLevel 3 gives "SWORD +3"; BoostLevel 0 gives
            // "SWORD".
            if(_currentItem.BoostLevel > 0) {
                _itemName.text = _currentItem.Name.ToUpper() + " +" + _currentItem.BoostLevel;
            } else {
                _itemName.text = _currentItem.Name.ToUpper();
            }
        }

        /// <summary>
        /// Rows for stats the item lacks are cleared, so they do not keep the text from the item
        /// shown before.
        /// </summary>
        private void SetupBaseStats() {
            // _currentItemEffects is null after ClearOldResult even though SetupItem never leaves
            // it null.
            if(_currentItem == null || _currentItemEffects == null) {
                for(int i = 0, cnt = _statsBase.Count; i < cnt; i++) {
                    _statsBase[i].ClearRow();
                }
                return;
            }
            if(_currentItem.HasStat(GearItem.StatType.Health)) {
                _statsBase[0].SetupStatRow(_currentItem, _currentItemEffects, GearItem.StatType.Health);
            } else {
                _statsBase[0].ClearRow();
            }
            if(_currentItem.HasStat(GearItem.StatType.Attack)) {
                _statsBase[1].SetupStatRow(_currentItem, _currentItemEffects, GearItem.StatType.Attack);
            } else {
                _statsBase[1].ClearRow();
            }
            if(_currentItem.HasStat(GearItem.StatType.Defence)) {
                _statsBase[2].SetupStatRow(_currentItem, _currentItemEffects, GearItem.StatType.Defence);
            } else {
                _statsBase[2].ClearRow();
            }
            if(_currentItem.HasStat(GearItem.StatType.Magic)) {
                _statsBase[3].SetupStatRow(_currentItem, _currentItemEffects, GearItem.StatType.Magic);
            } else {
                _statsBase[3].ClearRow();
            }
        }

        /// <summary>
        /// As with the base stats, texts for stats the item lacks are cleared. The
        /// version for a single stat below writes "0" instead.
        /// </summary>
        private void SetupReforgeStats() {
            if(_currentItem == null) {
                for(int i = 0, cnt = _reforgeStats.Count; i < cnt; i++) {
                    _reforgeStats[i].text = string.Empty;
                }
                return;
            }
            // Each value is the item's reforge bonus rounded with GMath.Round, prefixed by the
            // stat's icon string drawn in _reforgeStatsColor.
            if(_currentItem.HasStat(GearItem.StatType.Health)) {
                _reforgeStats[0].text = QLTextIconGetter.GetStatString(QLTextStatType.Health, _reforgeStatsColor) + " " + StringFormatter.StatNumber(GMath.Round(_currentItem.GetAdditionalStatFromReforge(GearItem.StatType.Health)), false);
            } else {
                _reforgeStats[0].text = string.Empty;
            }
            if(_currentItem.HasStat(GearItem.StatType.Attack)) {
                _reforgeStats[1].text = QLTextIconGetter.GetStatString(QLTextStatType.Attack, _reforgeStatsColor) + " " + StringFormatter.StatNumber(GMath.Round(_currentItem.GetAdditionalStatFromReforge(GearItem.StatType.Attack)), false);
            } else {
                _reforgeStats[1].text = string.Empty;
            }
            if(_currentItem.HasStat(GearItem.StatType.Defence)) {
                _reforgeStats[2].text = QLTextIconGetter.GetStatString(QLTextStatType.Defence, _reforgeStatsColor) + " " + StringFormatter.StatNumber(GMath.Round(_currentItem.GetAdditionalStatFromReforge(GearItem.StatType.Defence)), false);
            } else {
                _reforgeStats[2].text = string.Empty;
            }
            if(_currentItem.HasStat(GearItem.StatType.Magic)) {
                _reforgeStats[3].text = QLTextIconGetter.GetStatString(QLTextStatType.Magic, _reforgeStatsColor) + " " + StringFormatter.StatNumber(GMath.Round(_currentItem.GetAdditionalStatFromReforge(GearItem.StatType.Magic)), false);
            } else {
                _reforgeStats[3].text = string.Empty;
            }
        }

        /// <summary>
        /// Called by the save handlers, so the text shows the reforge bonus the item holds at the
        /// moment the save animation ends.
        /// </summary>
        private void SetupReforgeStat(int index, GearItem.StatType statType, QLTextStatType textStatType) {
            if(_currentItem != null && _currentItem.HasStat(statType)) {
                _reforgeStats[index].text = QLTextIconGetter.GetStatString(textStatType, _reforgeStatsColor) + " " + StringFormatter.StatNumber(GMath.Round(_currentItem.GetAdditionalStatFromReforge(statType)), false);
            } else {
                _reforgeStats[index].text = QLTextIconGetter.GetStatString(textStatType, _reforgeStatsColor) + " 0";
            }
        }

        private void SetupGearReforgePoints() {
            if(_currentItem == null) {
                _gearReforgePoints.text = string.Empty;
                return;
            }

            // The free points number is wrapped in a TextMeshPro rich-text color tag and then
            // inserted into the localized text.
            string stat = string.Format("<color=#04F0FFFF>{0}</color>", StringFormatter.StatNumber(_currentItem.FreeReforgePoints, false));

            _gearReforgePoints.text = Lexicon.GetByTextTag("I_REFORGE_GEAR_VIGOR", stat);

        }

        public void OnAnimatorHealthReforged() {
            // Each reforge handler shows its own stat's arrow and difference first, then counts
            // down; it must be called once per triggered Reforge animation to keep the counter
            // balanced.
            SetupStatAfterReforge(GearItem.StatType.Health, 0);
            _reforgeAnimationsCounter--;
            CheckReforgeAnimationCounter();
        }

        public void OnAnimatorAttackReforged() {
            SetupStatAfterReforge(GearItem.StatType.Attack, 1);
            _reforgeAnimationsCounter--;
            CheckReforgeAnimationCounter();
        }

        public void OnAnimatorDefenceReforged() {
            SetupStatAfterReforge(GearItem.StatType.Defence, 2);
            _reforgeAnimationsCounter--;
            CheckReforgeAnimationCounter();
        }

        public void OnAnimatorMagicReforged() {
            SetupStatAfterReforge(GearItem.StatType.Magic, 3);
            _reforgeAnimationsCounter--;
            CheckReforgeAnimationCounter();
        }

        private void CheckReforgeAnimationCounter() {
            // The check is for <= 0 rather than == 0, so a call with the counter already at 0
            // takes it to -1, still runs the callback and resets it to 0. The callback runs before
            // the reset.
            if(_reforgeAnimationsCounter <= 0) {
                OnReforgeAnimationFinished();
                _reforgeAnimationsCounter = 0;
            }
        }

        private void CheckSaveAnimationCounter() {
            if(_saveAnimationsCounter <= 0) {
                OnAnimatorSaveAnimationFinshed();
                _saveAnimationsCounter = 0;
                // After the save callback, the free reforge points text is refreshed from the
                // current item.
                SetupGearReforgePoints();
            }
        }

        public void OnHealthSavedAnimationFinished() {
            // Unity's overloaded == makes this true for a destroyed component, so a late call
            // after destruction touches no UI and leaves the counter as it is.
            if(this == null || this.Destroyed()) {
                return;
            }
            SetupReforgeStat(0, GearItem.StatType.Health, QLTextStatType.Health);
            _saveAnimationsCounter--;
            CheckSaveAnimationCounter();
        }

        public void OnAttackSavedAnimationFinished() {
            if(this == null || this.Destroyed()) {
                return;
            }
            SetupReforgeStat(1, GearItem.StatType.Attack, QLTextStatType.Attack);
            _saveAnimationsCounter--;
            CheckSaveAnimationCounter();
        }

        public void OnDefenceSavedAnimationFinished() {
            if(this == null || this.Destroyed()) {
                return;
            }
            SetupReforgeStat(2, GearItem.StatType.Defence, QLTextStatType.Defence);
            _saveAnimationsCounter--;
            CheckSaveAnimationCounter();
        }

        public void OnMagicSavedAnimationFinished() {
            if(this == null || this.Destroyed()) {
                return;
            }
            SetupReforgeStat(3, GearItem.StatType.Magic, QLTextStatType.Magic);
            _saveAnimationsCounter--;
            CheckSaveAnimationCounter();
        }

        public void OnReforgeAnimationFinished() {
            // Also reached directly from CheckReforgeAnimationCounter; a null callback means
            // nothing runs.
            if(_onReforgeAnimationFinished != null) {
                _onReforgeAnimationFinished.Invoke();
            }
        }

        public void OnAnimatorSaveAnimationFinshed() {
            if(_onSaveAnimationFinished != null) {
                _onSaveAnimationFinished.Invoke();
            }
        }
    }
}
