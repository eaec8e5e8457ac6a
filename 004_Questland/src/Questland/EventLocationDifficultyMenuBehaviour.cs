/*
 * Difficulty picker for an event location. Setup stores the location and configures each
 * inspector-defined button: its locked state, whether it is the current difficulty, an unlock hint
 * when a harder difficulty is locked, and a click listener. The selected difficulty lives in the
 * static QLEventLocationPopup.SelectedDifficulty, read and written through the Difficulty
 * property, so the choice is shared with that popup and outlives this component. A click changes
 * it only for a different, unlocked difficulty and then updates the current markers.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class EventLocationDifficultyMenuBehaviour : MonoBehaviour
    {
        [SerializeField] private List<DifficultyButton> _buttons;
        [SerializeField] private Color _colorForRequirementSkull;

        private BattleLocation _location;
        /// <summary>
        /// Proxies the static selection, so every instance and the popup see the same value.
        /// </summary>
        private BattleDifficulty Difficulty
        {
            get { return QLEventLocationPopup.SelectedDifficulty; }
            set { QLEventLocationPopup.SelectedDifficulty = value;}
        }

        public void Setup(BattleLocation location)
        {
            _location = location;
            if (_location == null)
            {
                // A null location only logs a warning. Setup continues and every button then shows
                // as locked.
                GLog.Warning("Given location is null");
            }
            SetupButtons();
        }

        private void SetupButtons()
        {
            for (int i = 0, cnt = _buttons.Count; i < cnt; i++)
            {
                var button = _buttons[i];
                var diff = button.Difficulty;
                // The unlocked state is computed once here and reused for both the hint and the
                // lock switch.
                var unlocked = _location != null && _location.IsEventDifficultyUnlocked(button.Difficulty);
                SetupRequirementInfo(button.Difficulty, button.UnlockRequirementInfo, unlocked);
                button.IsLocked.Value = !unlocked;
                button.IsCurrent.Value = button.Difficulty == Difficulty; 
                // Existing listeners are removed first; otherwise calling Setup again on the same
                // buttons would stack handlers.
                button.Button.onClick.RemoveAllListeners();
                // The lambda captures the local copy of the difficulty, so each button reports its
                // own value.
                button.Button.onClick.AddListener(() => OnClickDifficulty(diff));
            }
        }

        private void SetupRequirementInfo(BattleDifficulty difficulty, TextMeshProUGUI unlockRequirementInfo, bool isUnlocked)
        {
            // No hint is written for Unknown, Normal or unlocked buttons, and any existing text is
            // left as it was.
            if(unlockRequirementInfo == null
            || difficulty == BattleDifficulty.Unknown
            || difficulty == BattleDifficulty.Normal
            || isUnlocked)
            {
                return;
            }

            if (_location == null)
            {
                unlockRequirementInfo.text = string.Empty;
                return;
            }

            // Subtracting 1 steps to the enum value just below the button's difficulty, and the
            // hint shows that difficulty's skull count.
            var requirementDifficulty = difficulty - 1;
            unlockRequirementInfo.text = Lexicon.GetByTextTag("I_COMPLETE_TO_UNLOCK", GetSkullsForDifficulty(requirementDifficulty));
        }

        private string GetSkullsForDifficulty(BattleDifficulty difficulty)
        {
            var template = string.Empty;
            // Normal gives one skull, Hard two and Hell three. Any other value keeps the empty
            // template, which yields an empty string.
            switch (difficulty)
            {
                case BattleDifficulty.Normal:
                    template = "{0}";
                    break;
                case BattleDifficulty.Hard:
                    template = "{0}{0}";
                    break;
                case BattleDifficulty.Hell:
                    template = "{0}{0}{0}";
                    break;
            }

            return string.Format(template, QLTextIconGetter.GetIconString(QLTextIconType.Skull, _colorForRequirementSkull));
        }

        private void OnClickDifficulty(BattleDifficulty diff)
        {
            // Clicking the current difficulty, or clicking with no location, does nothing.
            if(_location == null || diff == Difficulty)
            {
                return;
            }

            // A locked difficulty shows an alert and leaves the selection unchanged.
            if (!_location.IsEventDifficultyUnlocked(diff))
            {
                AlertManager.Instance.ShowAlert("I_EVENT_DIFFICULTY_ALERT");
                return;
            }
            Difficulty = diff;
            // Only the current markers are updated here; lock states and hints stay as Setup drew
            // them.
            for (int i = 0, cnt = _buttons.Count; i < cnt; i++)
            {
                _buttons[i].IsCurrent.Value = _buttons[i].Difficulty == Difficulty;
            }
        }

        [Serializable]
        private struct DifficultyButton
        {
            public SwitchBehaviour IsLocked;
            public SwitchBehaviour IsCurrent;
            public TextMeshProUGUI UnlockRequirementInfo;
            public BattleDifficulty Difficulty;
            public Button Button;
        }
    }
}
