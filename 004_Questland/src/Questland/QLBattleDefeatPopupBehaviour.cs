/*
 * Runs the defeat popup shown after a lost battle. It fades the popup in, plays the defeat music
 * and offers shortcuts to hero gear, orbs, the chest shop and the battle log. The Config passed to
 * Show holds the battle's location, difficulty and mode. AnimateHide uses that Config to leave the
 * battle and then hides the popup, and a missing Config falls back to an exit with no mode and an
 * unknown location. Config also decides whether the skip info label is visible.
 */
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLBattleDefeatPopupBehaviour : GenericPopupBehaviour
    {
        
        /// <summary>
        /// Battle context passed as the Show parameter; AnimateHide reads its mode, location and
        /// difficulty, and ShowSkipInfo reads ShowSkipInfo.
        /// </summary>
        public class Config
        {
			public BattleLocationType LocationType;
            public BattleDifficulty BattleDifficulty;
            public BattleModeType BattleMode;
            public int StageNumber;
            public bool ShowSkipInfo;
        }

        [SerializeField] private TextMeshProUGUI _labelTitle;
        [SerializeField] private TextMeshProUGUI _labelSubTitle;
        [SerializeField] private TextMeshProUGUI _labelUpgradeGear;
        [SerializeField] private TextMeshProUGUI _labelUpgradeOrbs;
        [SerializeField] private TextMeshProUGUI _labelFindNewGear;
        [SerializeField] private TextMeshProUGUI _skipInfo;
        [SerializeField] private QLVisualTweenAlpha _tweenAlpha;        
        
        private SceneSwitcher.GameplayScreen _exitScreen;

        private Config _config;

        private CanvasGroup _myCanvas;

        /// <summary>
        /// The CanvasGroup is fetched before base.Awake, so it is set before anything in the base
        /// setup runs.
        /// </summary>
        protected override void Awake()
        {
            _myCanvas = GetComponent<CanvasGroup>();

            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _labelTitle.text = Lexicon.Get(LexiconTags.I_POPUP_DEFEAT_TITLE);
            _labelSubTitle.text = Lexicon.Get(LexiconTags.I_POPUP_DEFEAT_SUB_TITLE);
            _labelUpgradeGear.text = Lexicon.Get(LexiconTags.I_POPUP_DEFEAT_UPGRADE_GEAR);
            _labelUpgradeOrbs.text = Lexicon.Get(LexiconTags.I_POPUP_DEFEAT_UPGRADE_ORBS);
            _labelFindNewGear.text = Lexicon.Get(LexiconTags.I_POPUP_DEFEAT_FIND_NEW_GEAR);
            _skipInfo.text = Lexicon.Get(LexiconTags.I_BATTLE_DEFEAT_POPUP_SKIP_INFO).ToUpper();

            base.UpdateLocalization();
        }

        public override TweenBase Show(object parameter)
        {
            _tweenAlpha.Reset();
            _tweenAlpha.Play();
            // A parameter that is not a Config leaves _config null, which hides the skip info and
            // makes AnimateHide exit with default values.
            _config = parameter as Config;

            Audio.PlayBattleLostMusic();

            // The alpha is reset to 0 first so the fade always starts from invisible, even when
            // the popup is shown again.
            _myCanvas.alpha = 0f;
            var popupTween = new TweenCanvasGroupAlpha(_myCanvas, 0f, 1f)
            {
                Time = 2f,
                UnscaledTime = true,
                Creator = this
            };
            // The tween runs for 2 seconds with UnscaledTime set, and it is also returned so the
            // popup manager gets the same animation.
            popupTween.Play();

            ShowSkipInfo();
            
            return popupTween;
        }

        private void ShowSkipInfo()
        {
            // The label is filled again on every Show, and it is only visible when the Config asks
            // for it.
            _skipInfo.text = Lexicon.Get(LexiconTags.I_BATTLE_DEFEAT_POPUP_SKIP_INFO).ToUpper();
            _skipInfo.gameObject.SetActive(_config != null && _config.ShowSkipInfo);
        }

        public void OnClickUpgradeGear()
        {
            // Each shortcut starts navigation to its place first and then closes this popup by its
            // popup type.
            GameMaster.Switcher.GoToPlace(Place.Hero);
            PopupManager.Instance.HidePopup(PopupType.BattleDefeat);
        }

        public void OnClickUpgradeOrbs()
        {
            GameMaster.Switcher.GoToPlace(Place.HeroOrbs);
            PopupManager.Instance.HidePopup(PopupType.BattleDefeat);
        }

        public void OnClickFindNewGear()
        {
            GameMaster.Switcher.GoToPlace(Place.ChestShop);
            PopupManager.Instance.HidePopup(PopupType.BattleDefeat);
        }

        public void OnClickBattleLog()
        {
            // The battle log opens on top of this popup, which stays open; a gameplay setting
            // chooses between the new log and the old one.
            PopupManager.Instance.ShowPopup(GameplaySettings.IsNewBattleLogEnabled.Get() ? PopupType.BattleLogNew : PopupType.BattleLog);
        }

        public void AnimateHide()
        {
            if (_config == null)
            {
                // Without a Config, the battle is left with mode None and location Unknown, and no
                // difficulty is passed.
                GameMaster.Switcher.ExitBattle(BattleModeType.None, BattleLocationType.Unknown);
            }
            else
            {
                GameMaster.Switcher.ExitBattle(_config.BattleMode, _config.LocationType, _config.BattleDifficulty);
            }

            PopupManager.Instance.HidePopup(PopupType.BattleDefeat);
        }
    }
}
