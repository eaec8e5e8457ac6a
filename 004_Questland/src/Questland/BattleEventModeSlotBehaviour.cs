/*
 * Shows one slot in the battle event panel, standing for a single event mode. Setup stores the
 * mode, sets the finished and not-yet-started overlays, and starts loading the background. It then
 * fills the mode-specific elements (star progress for the event location mode) and toggles each
 * SlotSetup so only entries matching the mode type show. Update keeps both overlays in step with
 * the mode and refreshes the start countdown while the mode has not begun. OnClickEnter checks
 * that the mode is unlocked, then opens the event location popup or the boss list popup depending
 * on the mode type.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
	public class BattleEventModeSlotBehaviour : MonoBehaviour
	{
        /// <summary>
        /// Inspector-configured group of objects and a name label for one mode type. Entries whose
        /// Type differs from the current mode hide their objects.
        /// </summary>
        [Serializable]
        public struct SlotSetup
        {
            public EventMode Type;
            public GameObject[] SpecificGameObjects;
            public string EventModeNameTag;
            public TextMeshProUGUI EventModeNameLabel;
            public void Setup(EventMode currentMode)
            {
                for (int i = 0; i < SpecificGameObjects.Length; i++)
                {
                    var obj = SpecificGameObjects[i];
                    // Each object's active state follows the match, so changing modes also hides
                    // objects shown for the previous one.
                    obj.ChangeActive(Type == currentMode);
                }
                if (currentMode == Type)
                {
                    // The label is written only on a match, so non-matching entries keep whatever
                    // text they had.
                    EventModeNameLabel.text = Lexicon.GetByTextTag(EventModeNameTag);
                }
            }
        }
        [SerializeField]
        private RawImage _backgroundImage;
		[SerializeField]
		private SwitchBehaviour _backgroundGraphicHover;
        [HeaderAttribute("Objects For Event Location Mode")]
        [SerializeField]
        private SwitchBehaviour _eventLocationBattleStars;
        [SerializeField]
        private TextMeshProUGUI _currentStarsProgress;
        [HeaderAttribute("Deactivation of Event")]
        [SerializeField]
        private SwitchBehaviour _isNotActive;
        [SerializeField]
        private SwitchBehaviour _isAboutToBegin;
        [SerializeField]
        private TextMeshProUGUI _tfTimerLabel;
        [HeaderAttribute("Event Mode Specifics")]
        [SerializeField]
        private SlotSetup[] _setups;
        private Texture2D _currentTexture;
		/// <summary>
		/// Graphics id of the background last requested; 0 means none.
		/// </summary>
		private int _currentGraphicId;
		private int _lastSeconds;
        private const string EVENT_LOCATION_STAR_PROGRESS_FORMAT = "{0}/{1}";
        private SingleEventMode _eventMode;
        public SingleEventMode GetSingleEventMode { get { return _eventMode; } }
        public void Setup(SingleEventMode eventMode)
		{
			// Unity's overloaded == also catches a component that has already been destroyed.
			if (this == null || this.Destroyed())
			{
				return;
			}
			_eventMode = eventMode;
			if (_eventMode == null)
			{
				// A null mode deactivates the slot, but setup continues. Both overlays end up on,
				// the background is cleared and every SlotSetup is matched against
				// EventMode.Unknown.
				this.gameObject.Deactivate();
				GLog.Warning($"Given Battle Mode is null, deactivating self");
			}

			_isNotActive.Value = _eventMode == null || _eventMode.IsFinished;
            _isAboutToBegin.Value = _eventMode == null || _eventMode.HaveStarted == false;
			LoadGraphic();
			SetupMode();

            for (int i = 0; i < _setups.Length; i++)
            {
                var s = _setups[i];
                // A null mode maps to EventMode.Unknown, so entries configured for real modes are
                // hidden.
                s.Setup(_eventMode != null ? _eventMode.ModeType : EventMode.Unknown);
            }
		}

        void SetupMode()
        {
            if (_eventMode == null)
            {
                DisableAllModeElements();
                return;
            }
            // Only the event location mode has extra objects; other modes leave the stars switch
            // as it was.
            switch (_eventMode.ModeType)
            {
                case EventMode.EventLocation:
                    SetupEventLocationModeObjects();
                    break;
                default:
                    break;
            }
        }
        void DisableAllModeElements()
        {
            _eventLocationBattleStars.Value = false;
        }
        void SetupEventLocationModeObjects()
        {
            if (_eventMode == null)
            {
                return;
            }
            _eventLocationBattleStars.SetValue(true, true);
            // Shows current stars over the maximum, e.g. "4/9" for 4 of 9 stars.
            _currentStarsProgress.text = string.Format(EVENT_LOCATION_STAR_PROGRESS_FORMAT, _eventMode.GetEventLocationStarsValue(), _eventMode.GetEventLocationStarsMaximumStarsCount());
        }
        private void LoadGraphic()
		{
			if (_eventMode == null)
			{
				_currentTexture = null;
				_currentGraphicId = 0;
				_backgroundImage.texture = null;
				_backgroundGraphicHover.Value = true;
				return;
			}
			// The texture is reused only when the id matches and the image still shows the texture
			// loaded for it. Otherwise the overlay goes back on and a new load starts.
			if (_eventMode.GraphicId == _currentGraphicId && _currentTexture != null && _currentTexture == _backgroundImage.texture)
			{
				_backgroundGraphicHover.Value = false;
				return;
			}
			_currentGraphicId = _eventMode.GraphicId;
			_currentTexture = null;
			_backgroundGraphicHover.Value = true;
			var background = _eventMode.GetBackgroundInfo();
			// Without background info the overlay stays on and the image keeps its previous
			// texture.
			if (background == null)
			{
				GLog.Warning($"Can't load background for event mode graphic, background will remain default");
				return;
			}
			ResourceLoader.LoadGameObjectOrTexture(background, OnGraphicLoaded);
		}
		private void OnGraphicLoaded(GameObject prefab, Texture2D texture)
		{
			if (this == null || this.Destroyed())
			{
				GLog.Info($"Cancelling loading event mode background, this is destroyed");
				return;
			}
			// Only the texture is used, so a result that is a prefab alone also leaves the default
			// background and overlay.
			if (texture == null)
			{
				GLog.Warning($"Loaded background for event mode is null, background will remain default");
				return;
			}
			_backgroundGraphicHover.SetValue(false, true);
			_currentTexture = texture;
			_backgroundImage.texture = _currentTexture;
		}
		public void OnClickEnter()
		{
			switch (_eventMode.ModeType)
			{
				case EventMode.EventLocation:
					OnClickEnterToEventLocation();
					break;
				case EventMode.Bosses:
					OnClickEnterToBossesEvent();
					break;
				default:
					break;
			}
		}
        private void OnClickEnterToBossesEvent()
        {
            if (_eventMode == null)
            {
                GLog.Warning($"Event boss is null when player tapped, enter button");
                return;
            }
            if (!_eventMode.IsUnlocked())
            {
                AlertManager.Instance.ShowAlert($"I_EVENT_BOSS_IS_CLOSED");
                return;
            }
            PopupManager.Instance.ShowIfNotVisible(PopupType.EventBossListPopup, null, null, null);
        }
        private void OnClickEnterToEventLocation()
        {
            if (_eventMode == null)
            {
                GLog.Warning($"Event location is null when player tapped, enter button");
                return;
            }
            if (!_eventMode.IsUnlocked())
            {
                AlertManager.Instance.ShowAlert($"I_EVENT_LOCATION_IS_CLOSED");
                return;
            }
            // If the popup is already open, a second tap does nothing.
            if (PopupManager.Instance.IsPopupVisible(PopupType.EventLocationPopup))
            {
                return;
            }
            var location = _eventMode.GetEventLocation();
            if (location == null)
            {
                GLog.Warning($"Something went, wrong and we couldn't get event location for You, contact support.");
                return;
            }

            PopupManager.Instance.ShowPopup(PopupType.EventLocationPopup, new QLEventLocationPopup.Config()
            {
                Location = location
            });
        }
        private void Update()
        {
            if (_eventMode == null)
            {
                return;
            }
            // The overlays are refreshed every frame, so a slot set up earlier follows the mode's
            // start and finish without another Setup.
            _isNotActive.SetValue(_eventMode.IsFinished, true);
            _isAboutToBegin.SetValue(_eventMode.HaveStarted == false, true);
            if(!_isAboutToBegin.Value)
            {
                return;
            }
            int secondsLeft = _eventMode.SecondsLeftToStart();
            // Text is rebuilt only when the second count changes.
            if (_lastSeconds == secondsLeft)
                return;

            _lastSeconds = secondsLeft;
            _tfTimerLabel.text = Lexicon.GetByTextTag("I_BATTLE_EVENT_MODE_WILL_START_TIMER", QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(_lastSeconds));
        }
    }
}
