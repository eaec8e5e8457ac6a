/*
 * Shows an event location in a horizontal snap scroller with one page per difficulty. Each page is
 * a QLEventLocationSinglePopup, shown only when that difficulty is unlocked. The chosen difficulty
 * is a static field with a static change event, so it is shared by all instances and kept between
 * openings. Dragging the scroller sets the difficulty, and any change of the difficulty snaps the
 * scroller back to the matching page. OnEnable and OnDisable add and remove both subscriptions.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLEventLocationPopup : GenericPopupBehaviour
    {
        [SerializeField]
        private List<QLEventLocationSinglePopup> _difficultyPopups;

        [SerializeField]
        private EventLocationDifficultyMenuBehaviour _menu;

        /// <summary>
        /// Read in parallel with _difficultyPopups by index, so it needs at least as many entries
        /// as there are popups.
        /// </summary>
        [SerializeField]
        private List<BattleDifficulty> _difficulties;

        [SerializeField]
        private ScrollRectSnap _snap;

        /// <summary>
        /// Static, so the last difficulty the player chose is still selected when the popup is
        /// opened again. It stays Unknown only until the first Setup.
        /// </summary>
        private static BattleDifficulty _selectedDifficulty = BattleDifficulty.Unknown;

        public class Config
        {
            public BattleLocation Location;
        }

        private static Action _onDifficultyChangedEvent = null;

        public static BattleDifficulty SelectedDifficulty
        {
            get { return _selectedDifficulty; }
            // Only a real change raises the event, so snapping to the page that is already
            // selected does not loop back into another snap.
            set
            {
                if (_selectedDifficulty == value) return;

                _selectedDifficulty = value;

                if (_onDifficultyChangedEvent != null)
                {
                    _onDifficultyChangedEvent.Invoke();
                }
            }
        }

        private Config _config;

        protected override void OnEnable()
        {
            _snap.OnDragEndIndexEvent += SetupDifficulty;
            _onDifficultyChangedEvent += OnDifficultyChanged;
            
            base.OnEnable();
        }

        /// <summary>
        /// Picks the highest unlocked difficulty, trying Hell, then Hard, then Normal. Without a
        /// config or location it falls back to Normal.
        /// </summary>
        private BattleDifficulty SelectCurrentBestDiff()
        {
            if (_config == null || _config.Location == null)
            {
                return BattleDifficulty.Normal;
            }

            if (_config.Location.IsEventDifficultyUnlocked(BattleDifficulty.Hell))
            {
                return BattleDifficulty.Hell;
            }

            if (_config.Location.IsEventDifficultyUnlocked(BattleDifficulty.Hard))
            {
                return BattleDifficulty.Hard;
            }

            return BattleDifficulty.Normal;
        }

        /// <summary>
        /// Maps snap page index 0, 1 and 2 to Normal, Hard and Hell. Any other index leaves the
        /// difficulty unchanged, but the menu is still refreshed.
        /// </summary>
        private void SetupDifficulty(int snapIndex)
        {
            switch (snapIndex)
            {
                case 0:
                    SelectedDifficulty = BattleDifficulty.Normal;
                    break;
                case 1:
                    SelectedDifficulty = BattleDifficulty.Hard;
                    break;
                case 2:
                    SelectedDifficulty = BattleDifficulty.Hell;
                    break;
            }

            SetupDifficultyMenu();
        }

        /// <summary>
        /// Unknown snaps to the first page, the same as Normal. The snap is animated.
        /// </summary>
        private void SetupCorrectDifficulty()
        {
            switch (SelectedDifficulty)
            {
                case BattleDifficulty.Normal:
                case BattleDifficulty.Unknown:
                    _snap.Snap(0, instant: false);
                    break;
                case BattleDifficulty.Hard:
                    _snap.Snap(1, instant: false);
                    break;
                case BattleDifficulty.Hell:
                    _snap.Snap(2, instant: false);
                    break;
            }
        }

        protected override void OnDisable()
        {
            _onDifficultyChangedEvent -= OnDifficultyChanged;
            _snap.OnDragEndIndexEvent -= SetupDifficulty;
            
            base.OnDisable();
        }


        private void OnDifficultyChanged()
        {
            SetupCorrectDifficulty();
        }

        /// <summary>
        /// Setup may set the difficulty and trigger a snap through the event. The explicit call
        /// that follows also covers the case where the difficulty did not change.
        /// </summary>
        public override TweenBase Show(object parameter)
        {
            Setup(parameter as Config);
            SetupCorrectDifficulty();
            return base.Show(parameter);
        }

        private void Setup(Config config)
        {
            _config = config;

            if (_config == null)
            {
                GLog.Warning("Given _config is null");
            }

            // The best unlocked difficulty is chosen only on first use; after that the player's
            // last choice is kept.
            if (SelectedDifficulty == BattleDifficulty.Unknown)
            {
                SelectedDifficulty = SelectCurrentBestDiff();
            }

            SetupDifficultyMenu();
            SetupSlots();
        }

        private void SetupSlots()
        {
            if (_config == null || _config.Location == null)
            {
                DisableAllSlots();
                return;
            }

            for (int i = 0, iMax = _difficultyPopups.Count; i < iMax; ++i)
            {
                // Locked difficulties hide their page instead of showing it empty.
                if (_config.Location.IsEventDifficultyUnlocked(_difficulties[i]) == false)
                {
                    _difficultyPopups[i].gameObject.Deactivate();
                    continue;
                }

                _difficultyPopups[i].gameObject.Activate();
                _difficultyPopups[i].Setup(new QLEventLocationSinglePopup.Config
                {
                    Location = _config.Location,
                    Difficulty = _difficulties[i]
                });
            }
        }

        private void DisableAllSlots()
        {
            for (int i = 0, iMax = _difficultyPopups.Count; i < iMax; ++i)
            {
                _difficultyPopups[i].gameObject.Deactivate();
            }
        }

        private void SetupDifficultyMenu()
        {
            if (_config == null)
            {
                _menu.Setup(null);
                return;
            }

            _menu.Setup(_config.Location);
        }

        public void OnClickCloseButton()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }
    }
}
