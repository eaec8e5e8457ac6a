/*
 * Draws one row of the event boss level list. The owning list calls Setup with the level's static
 * data, its availability, lock and selection state, the receiver for clicks and an optional
 * runaway timestamp, and the row sets its switches, reward icons, background and timer from them.
 * OnClicked passes the row's level number back to that receiver.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLEventBossLevelSlot : ExtendedMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private SwitchBehaviour _notAvailableSwitch;
        [SerializeField] private SwitchBehaviour _lockedSwitch;
        [SerializeField] private SwitchBehaviour _selectedSwitch;

        [SerializeField] private QLItemIconSpawner _trophiesIcon;
        [SerializeField] private QLItemIconSpawner _medalsIcon;
        [SerializeField] private Image _contentImage;
        [SerializeField] private Sprite _contentSpriteNotSelected;
        [SerializeField] private Sprite _contentSpriteSelected;
        [SerializeField] private GenericTimerBehaviour _genericTimerBehaviour;
        
        /// <summary>
        /// Stays false until Setup runs, so clicks before Setup are ignored.
        /// </summary>
        private bool _isAvailable;
        private StaticBossSingleLevelData _levelData; 
        private Action _selectAction;
        private IEventBossLevelSlotSelected _selectedReceiver;

        public void Setup(StaticBossSingleLevelData levelData, bool available, bool isLocked, bool isSelected, IEventBossLevelSlotSelected selectedReceiver, double timerResetTimestamp = 0)
        {
            _levelData = levelData;
            _levelText.text = levelData.Level.ToString();
            _isAvailable = available;
            // A locked level also shows as not available even when available is true; for example,
            // available = true and isLocked = true turns both switches on.
            _notAvailableSwitch.Value = !available || isLocked;
            _selectedSwitch.Value = isSelected;
            _lockedSwitch.Value = isLocked;
            _selectedReceiver = selectedReceiver;
            // One callback is shared by both icons so that trophy and medal amounts use the same
            // font size, 14.
            Action<QLItemIcon.Config> configCallback = x => { x.ForceAmountFontSize = 14; };
            _trophiesIcon.Spawn(GameMaster.World.Config.BattleEventTrophies, levelData.TrophiesAmount, QLItemIconElements.Amount, configCallback);
            _medalsIcon.Spawn(GameMaster.World.Config.BattleEventMedal, levelData.MedalsAmount, QLItemIconElements.Amount, configCallback);
            // Even levels keep the normal X scale and odd levels are mirrored, so neighbouring
            // rows alternate: level 4 gives 1, level 5 gives -1.
            _contentImage.transform.localScale = new Vector3(levelData.Level % 2 == 0 ? 1 : -1, 1, 1);
            _contentImage.sprite = isSelected ? _contentSpriteSelected : _contentSpriteNotSelected;
            // The timer is optional in the prefab; when the caller passes no timestamp it receives
            // 0.
            if (_genericTimerBehaviour != null)
            {
                _genericTimerBehaviour.SetTimer(timerResetTimestamp);
            }
        }
        
        public void OnClicked()
        {
            // Only availability is checked, so a locked row that was marked available still
            // forwards its click.
            if (!_isAvailable || _selectedReceiver == null)
            {
                return;
            }
            _selectedReceiver.Selected(_levelData.Level);
        }
    }
}
