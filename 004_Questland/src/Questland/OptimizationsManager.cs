/*
 * Tracks the active quality preset and the frame-rate cap, switching both with the battery-saving
 * setting. Turning battery saving on selects QualityPreset.Low, and turning it off restores
 * Default. Each change recomputes Application.targetFrameRate and writes the setting back to
 * GameplaySettings. Initialize must run before battery saving is switched off, because Default
 * stays null until then. Initialize also starts a job that recomputes the frame rate every second,
 * so the cap follows whichever popup and panel are showing.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Questland
{
    public class OptimizationsManager
    {
        private bool _isBatterySavingEnabled = false;
        public OptimizationsManager()
        {
            Current = QualityPreset.High;
        }
        public QualityPreset Current
        {
            get; set;
        }
        public QualityPreset Default
        {
            get; private set;
        }
        public bool IsBatterySavingEnabled
        {
            get { return _isBatterySavingEnabled; }
            set
            {
                _isBatterySavingEnabled = value;
                    
                Current = value ? 
                    QualityPreset.Low :
                    Default;
                
                UpdateFramerate();
                // Writes the stored setting only when it differs, so Initialize, which assigns the
                // property from that same setting, causes no write.
                if (GameplaySettings.IsBatterySavingEnabled.Get() != value)
                {
                    GameplaySettings.IsBatterySavingEnabled.Set(value);
                }
            }
        }

        public void Initialize()
        {
            Default = Current = QualityPreset.High;

            IsBatterySavingEnabled = GameplaySettings.IsBatterySavingEnabled.Get();
            
            UpdateFrameRateJob();
        }

        private void UpdateFrameRateJob() 
        {
            // Each run schedules the next one-second job, giving a repeating update for as long as
            // GameMaster.Jobs runs them.
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1f, () =>
            {
                UpdateFramerate();
                UpdateFrameRateJob();
            }, GameMaster.Instance));
        }

        /// <summary>
        /// The base rate is 60 in production, otherwise the FPS setting with a floor of 10. Battery
        /// saving divides it with integer division, by 2 for Low and by 3 for High: 60 becomes 30
        /// or 20, and 45 becomes 22 or 15. Any other mode keeps the base rate.
        /// </summary>
        public void UpdateFramerate()
        {
            var targetFramerate = GameplaySettings.IsProd()
                ? 60
                : Mathf.Max(10, GameplaySettings.FPS.Get());
            if (IsBatterySavingEnabled)
            {
                switch (GetCurrentBatterySavingMode())
                {
                    case BatterySavingMode.Low:
                        targetFramerate /= 2;
                        break;

                    case BatterySavingMode.High:
                        targetFramerate /= 3;
                        break;
                }
            }

            Application.targetFrameRate = targetFramerate;
        }
        
        /// <summary>
        /// Returns None while core managers are missing or a load or transition is in progress.
        /// Otherwise the popup's mode, or High when there is no popup, is capped by the panel: a
        /// None panel forces None and a Low panel lowers High to Low. For example, popup High with
        /// panel Low gives Low.
        /// </summary>
        private BatterySavingMode GetCurrentBatterySavingMode()
        {
            // GameMaster class might be unavailable, when user interacts with popup available at loading-screen
            if (GameMaster.Instance == null
                || PopupManager.Instance == null
                || GameMaster.Switcher == null)
            {
                return BatterySavingMode.None;
            }
            
            if (GameMaster.Switcher.IsPreloading
                || GameMaster.Switcher.DuringTransition()
                || PopupManager.Instance.IsLoadingPopup())
            {
                return BatterySavingMode.None;
            }

            var batterySavingMode = BatterySavingMode.High;

            var currentPopup = PopupManager.Instance.GetCurrentPopup();
            if (currentPopup != null)
            {
                batterySavingMode = currentPopup.GetBatterySavingMode();
            }
                
            var currentPanel = GameMaster.Switcher.GetCurrentPanel();
            if (currentPanel != null)
            {
                var panelBatterySavingMode = currentPanel.GetBatterySavingMode();
                if (panelBatterySavingMode == BatterySavingMode.None)
                {
                    batterySavingMode = BatterySavingMode.None;
                }
                else if (panelBatterySavingMode == BatterySavingMode.Low)
                {
                    if (batterySavingMode == BatterySavingMode.High)
                    {
                        batterySavingMode = BatterySavingMode.Low;
                    }
                }
            }
            
            return batterySavingMode;
        }
    }

    /// <summary>
    /// High and Low are shared static instances, so Current refers to one of those same objects,
    /// and changing its fields affects every holder.
    /// </summary>
    [Serializable]
    public class QualityPreset
    {
        public class QuestbattleSettings
        {
            public bool ShowEnvParticles = true;
            public bool UseHDPrefabs = true;
            
            /// <summary>
            /// Declared range is 0.5 to 1; Low uses the lower bound.
            /// </summary>
            [Range(0.5f, 1f)]
            public float DrawDistanceMultiplier = 1f;
        }
        
        public QuestbattleSettings Questbattle = new QuestbattleSettings();

        public FourStepsQuality SpellQuality;
        
        public static readonly QualityPreset High;
        public static readonly QualityPreset Low;
        
        static QualityPreset()
        {
            High = InitHigh();
            Low = InitLow();
        }

        /// <summary>
        /// A plain new instance takes the field initializer values: particles and HD prefabs on,
        /// multiplier 1, and the default SpellQuality value.
        /// </summary>
        private static QualityPreset InitHigh()
        {
            return new QualityPreset();
        }

        private static QualityPreset InitLow()
        {
            var questbattleSettings = new QuestbattleSettings
            {
                ShowEnvParticles = false,
                UseHDPrefabs = false,
                DrawDistanceMultiplier = 0.5f,
            };
            
            return new QualityPreset
            {
                Questbattle = questbattleSettings,
                SpellQuality = FourStepsQuality.VeryLow,
            };
        }
    }
}
