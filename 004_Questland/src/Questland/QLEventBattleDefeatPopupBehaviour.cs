/*
 * Runs the defeat popup for event battles. Like the regular defeat popup, it fades in over 2
 * seconds, plays the defeat music and, in AnimateHide, leaves the battle using the Config passed
 * to Show. It also shows the event's current multiplier and offers links to event crafting,
 * milestones, multipliers, the chest shop and the battle log. Every link except the battle log
 * closes the popup itself.
 */
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLEventBattleDefeatPopupBehaviour : GenericPopupBehaviour
    {
        /// <summary>
        /// Battle context passed as the Show parameter and read only by AnimateHide.
        /// </summary>
        public class Config
        {
            public BattleLocationType LocationType;
            public BattleDifficulty BattleDifficulty;
            public BattleModeType BattleMode;
        }

        [SerializeField] private TextMeshProUGUI _multiplierText;
        [SerializeField] private QLVisualTweenAlpha _tweenAlpha;        
        
        private SceneSwitcher.GameplayScreen _exitScreen;

        private Config _config;

        private CanvasGroup _myCanvas;

        protected override void Awake()
        {
            _myCanvas = GetComponent<CanvasGroup>();

            base.Awake();
        }

        public override TweenBase Show(object parameter)
        {
            _tweenAlpha.Reset();
            _tweenAlpha.Play();
            // A parameter that is not a Config leaves _config null, and AnimateHide then exits
            // with no battle mode.
            _config = parameter as Config;

            Audio.PlayBattleLostMusic();

            // The alpha is reset to 0 so that every showing fades in from invisible.
            _myCanvas.alpha = 0f;
            var popupTween = new TweenCanvasGroupAlpha(_myCanvas, 0f, 1f)
            {
                Time = 2f,
                UnscaledTime = true,
                Creator = this
            };
            popupTween.Play();
            // The multiplier is read once per Show, e.g. a current multiplier of 3 is shown as
            // "x3".
            _multiplierText.text = "x" + GameMaster.World.BattleEvent.EventMultipliers.CurrentMultiplier;

            return popupTween;
        }

        public void OnClickCraftItems()
        {
            GameMaster.Switcher.GoToPlace(Place.EventChallengeCraft1);
            CloseSelf();
        }

        public void OnClickCollectMilestones()
        {
            // The milestones place is opened only in the callback, after the battle event screen
            // has been shown.
            GameMaster.Switcher.ShowBattleEvent(delegate
            {
                GameMaster.Switcher.GoToPlace(Place.BattleEventMilestones);
            });
            CloseSelf();
        }

        public void OnClickFindNewGear()
        {
            GameMaster.Switcher.GoToPlace(Place.ChestShop);
            CloseSelf();
        }

        public void OnClickIncreaseMutliplier()
        {
            GameMaster.Switcher.GoToPlace(Place.BattleEventMultipliers);
            CloseSelf();
        }

        public void OnClickBattleLog()
        {
            // Opens on top without closing this popup; a gameplay setting picks the new log or the
            // old one.
            PopupManager.Instance.ShowPopup(GameplaySettings.IsNewBattleLogEnabled.Get() ? PopupType.BattleLogNew : PopupType.BattleLog);
        }

        public void AnimateHide()
        {
            if (_config == null)
            {
                // Falls back to mode None and location Unknown when Show got no Config.
                GameMaster.Switcher.ExitBattle(BattleModeType.None, BattleLocationType.Unknown);
            }
            else
            {
                GameMaster.Switcher.ExitBattle(_config.BattleMode, _config.LocationType, _config.BattleDifficulty);
            }

            CloseSelf();
        }
    }
}
