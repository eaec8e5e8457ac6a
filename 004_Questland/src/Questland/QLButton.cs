/*
 * Handles pointer input for a custom button and tells apart a tap, a hold, a release after a hold,
 * and a tap while disabled. OnPointerDown marks the press; Update counts unscaled time and raises
 * OnHold once the threshold passes; OnPointerUp or OnPointerExit then raises OnClick, OnRelease or
 * OnClickDisabled and resets the press. Color, enabled state and mask changes made before Awake
 * are queued in _onAwakeAction and replayed in Awake in call order. The sprite follows the press
 * and color state, the alpha dims when disabled, and a curve-driven scale bump runs from Update.
 */
using System;
using System.Collections.Generic;
using DG.Tweening.Core.Easing;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Questland {
    public class QLButton : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler {
        /// <summary>
        /// Alpha applied to the image and content while the button is disabled.
        /// </summary>
        private const float DISABLED_ALPHA = 0.4f;

        private bool _isEnabled = true;

        private Sprite _activeButton;
        private Sprite _clickedButton;

        [SerializeField] private Image           _buttonImage;
        [SerializeField] private QLButtonContent _buttonContent;
        [SerializeField] private QLBlinkAndBump  _blinkAndBump;

        [SerializeField] private List<QLButtonColorInfo> _buttonColors;
        [SerializeField] private Image                   _spriteIcon;
        [SerializeField] private Mask                    _mask;
        [SerializeField] private GameObject              _subscriptionIcon;

        private bool            _isAwake;
        private bool            _isClicked;
        private bool            _isHolding;
        private bool            _isBlinking;
        private float           _currentHoldTime;
        private QLButtonColor   _currentColor;
        private QLButtonImageColorer _imageColorer;
        /// <summary>
        /// Setters called before Awake append themselves here; Awake runs them in order and then
        /// clears the queue.
        /// </summary>
        private System.Action        _onAwakeAction;

        [SerializeField] private AnimationCurve _animationCurve;
        [SerializeField] private Vector3        _startScale;
        [SerializeField] private Vector3        _endScale;
        [SerializeField] private float          _wholeAnimationTime = 2.0f;
        [SerializeField] private List<Transform> _objectsToAnimate;
        private                  bool            _isBumpAnimating;
        private                  float           _currentBumpTime;

        /// <summary>
        /// Press time in unscaled seconds after which the press counts as a hold instead of a tap.
        /// </summary>
        public float HoldToPerformActionSec = 0.5f;

        private string _tapSound = "tap_sound";

        public bool BlinkActive {
            get => _isBlinking;
            set {
                _isBlinking = value;
                SetupBlink();
            }
        }

        /// <summary>
        /// Events are assigned only through SetDelegates; each is invoked with ?., so a null event
        /// is skipped.
        /// </summary>
        public Button.ButtonClickedEvent OnClick { get; private set; }

        public Button.ButtonClickedEvent OnClickDisabled { get; private set; }

        public Button.ButtonClickedEvent OnHold { get; private set; }

        public Button.ButtonClickedEvent OnRelease { get; private set; }

        /// <summary>
        /// Changes the sprite only when the value actually changes. The clicked sprite is shown
        /// only while enabled, so a disabled button keeps its active look when pressed.
        /// </summary>
        public bool IsClicked {
            get => _isClicked;
            set {
                if (_isClicked == value) {
                    return;
                }

                _isClicked          = value;
                _buttonImage.sprite = _isClicked && IsEnabled ? _clickedButton : _activeButton;
            }
        }

        /// <summary>
        /// Unknown is rejected with an error. Before Awake the call is queued and replayed, so a
        /// color set during instantiation is still applied.
        /// </summary>
        public void SetColor(QLButtonColor buttonColor) {
            if (buttonColor == QLButtonColor.Unknown) {
                Log.Message(MessageType.Error, "Can't set unkown color to the button");
                return;
            }

            if (!_isAwake) {
                var tmpValue = buttonColor;
                _onAwakeAction += () => SetColor(tmpValue);
                return;
            }

            _currentColor = buttonColor;
            UpdateColor();
        }

        /// <summary>
        /// Applies every entry whose color matches the current one, so if several match, the last
        /// one's sprites and font are the ones left.
        /// </summary>
        private void UpdateColor() {
            for (int i = 0, cnt = _buttonColors.Count; i < cnt; i++) {
                var buttonColor = _buttonColors[i];

                if (buttonColor.Color != _currentColor) {
                    continue;
                }

                _activeButton  = buttonColor.ActiveImage;
                _clickedButton = buttonColor.ClickedImage;
                _buttonContent.SetTextBasedOnColor(buttonColor.FontColor, buttonColor.FontMaterial);
                _buttonImage.sprite = !IsClicked ? _activeButton : _clickedButton;
            }
        }

        /// <summary>
        /// The icon object is hidden when the sprite is null.
        /// </summary>
        public void SetCustomSpriteIcon(Sprite sprite) {
            _spriteIcon.sprite  = sprite;
            _spriteIcon.enabled = true;
            _spriteIcon.gameObject.SetActive(sprite != null);
        }

        /// <summary>
        /// Relies on a LayoutElement being on the icon's object.
        /// </summary>
        public void SetCustomSpriteSize(float width, float height, bool preserveAspect) {
            var layoutElement = _spriteIcon.GetComponent<LayoutElement>();
            layoutElement.minHeight    = height;
            layoutElement.minWidth     = width;
            _spriteIcon.preserveAspect = preserveAspect;
        }

        /// <summary>
        /// Before Awake the value is queued; afterwards changing it updates both the alpha and the
        /// blink, since blinking runs only while enabled.
        /// </summary>
        public bool IsEnabled {
            get => _isEnabled;
            set {
                if (!_isAwake) {
                    var tmp = value;
                    _onAwakeAction += () => IsEnabled = tmp;
                    return;
                }

                _isEnabled = value;
                SetupCorrectColor();
                SetupBlink();
            }
        }

        public bool IsMaskEnabled {
            get => _mask.enabled;
            set {
                if (!_isAwake) {
                    var tmp = value;
                    _onAwakeAction += () => IsMaskEnabled = tmp;
                    return;
                }

                _mask.enabled = value;
            }
        }

        private void SetupBlink() {
            if (_blinkAndBump != null) {
                _blinkAndBump.BlinkingAction(BlinkActive && IsEnabled);
            }
        }

        /// <summary>
        /// The colorer is added here, so SetupCorrectColor before this point finds it null; queued
        /// actions replayed just below therefore see it.
        /// </summary>
        private void Awake() {
            _isAwake = true;

            _buttonImage.sprite = _activeButton;
            _imageColorer       = _buttonImage.gameObject.AddComponent<QLButtonImageColorer>();

            if (_onAwakeAction != null) {
                _onAwakeAction.Invoke();
                _onAwakeAction = null;
            }
        }

        /// <summary>
        /// The bump advances first so it animates even while the button is idle.
        /// </summary>
        private void Update() {
            UpdateBump();
            
            // Releases a hold when no touch remains anywhere, even if no pointer-up or exit event
            // reached this button.
            if (IsClicked && IsEnabled && _isHolding && !GestureRecognizer.IsAnyTouch()) {
                OnRelease?.Invoke();
                ResetButtonState();
            }

            // The hold timer runs only during an enabled press that has not yet become a hold, so
            // OnHold fires at most once per press.
            if (!IsEnabled || !IsClicked || _isHolding) {
                return;
            }

            // Unscaled time keeps the hold threshold working while the game's time scale is
            // changed. With the default 0.5 s threshold, OnHold fires on the first frame at or
            // after half a second of pressing.
            _currentHoldTime += Time.unscaledDeltaTime;

            if (!(_currentHoldTime >= HoldToPerformActionSec)) {
                return;
            }

            _isHolding = true;
            OnHold?.Invoke();
        }

        /// <summary>
        /// Alpha is 1 when enabled and 0.4 when disabled; without the colorer neither the image nor
        /// the content is updated.
        /// </summary>
        private void SetupCorrectColor() {
            var color = _isEnabled ? 1.0f : DISABLED_ALPHA;

            if (_imageColorer == null) {
                Log.Message(MessageType.Warning, "Image button colorer is null");
                return;
            }
            _imageColorer.SetAlpha(color);
            if (_buttonContent == null) {
                Log.Message(MessageType.Warning, "button content is null");
                return;
            }
            _buttonContent.SetAlpha(color);
        }

        /// <summary>
        /// No tap sound plays when the sound is empty or when the button's title equals the
        /// localized claim text.
        /// </summary>
        private void PlaySound() {
            if (string.IsNullOrEmpty(_tapSound) || IsClaimButton()) {
                return;
            }
            Audio.PlaySound(_tapSound, 0, false, false);
        }

        private bool IsClaimButton() {
            return _buttonContent.GetTitle() == Lexicon.GetByTextTag("B_CLAIM");
        }

        /// <summary>
        /// Replaces all four events at once; passing null for one disables that callback.
        /// </summary>
        public void SetDelegates(Button.ButtonClickedEvent onClickButton, Button.ButtonClickedEvent onDisabledClick, Button.ButtonClickedEvent onHold, Button.ButtonClickedEvent onReleased) {
            OnRelease       = onReleased;
            OnClick         = onClickButton;
            OnClickDisabled = onDisabledClick;
            OnHold          = onHold;
        }

        /// <summary>
        /// Each press restarts the hold timer and cancels any running bump so the scale returns to
        /// its start value.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) {
            _currentHoldTime = 0.0f;
            IsClicked        = true;
            
            ResetBump();

            // The sound and haptic feedback are given only for enabled buttons.
            if (IsEnabled) {
                PlaySound();
                if (GameMaster.Flags.IsHapticEngineEnabledOnButtons) {
                    TapticPlugin.TapticManager.Selection();
                }
            }
        }

        /// <summary>
        /// Leaving the button ends the press: a hold already underway raises OnRelease, while a tap
        /// in progress is dropped without OnClick.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData) {
            if (IsClicked && IsEnabled && _isHolding) {
                OnRelease?.Invoke();
            }
            ResetButtonState();
        }

        public void OnPointerUp(PointerEventData eventData) {
            // Pointer-up at the end of a drag does not count as a click; it only ends the press.
            if (eventData.dragging) {
                if (IsClicked && IsEnabled && _isHolding) {
                    OnRelease?.Invoke();
                }
                ResetButtonState();
                return;
            }

            // A press that became a hold ends with OnRelease; a press on a disabled button raises
            // OnClickDisabled; only an enabled press shorter than the hold threshold raises
            // OnClick.
            if (IsClicked && IsEnabled && _isHolding) {
                OnRelease?.Invoke();
            }
            else if (IsClicked && !IsEnabled) {
                OnClickDisabled?.Invoke();
            }
            else if (IsClicked && IsEnabled && !_isHolding) {
                OnClick?.Invoke();
            }

            ResetButtonState();
        }

        /// <summary>
        /// Setting IsClicked through its property restores the active sprite.
        /// </summary>
        private void ResetButtonState() {
            _isHolding       = false;
            _currentHoldTime = 0;
            IsClicked        = false;
        }

        public void SetContentType(QLButtonContentType contentType) {
            _buttonContent.SetupContentType(contentType);
        }

        public void SetData(string title = null, int? price = null, QLTextIconType iconType = QLTextIconType.Unknown, int? price2 = null, QLTextIconType iconType2 = QLTextIconType.Unknown, uint templateID = 0, int templateSize = 0) {
            _buttonContent.SetData(title, price, iconType, price2, iconType2, templateID, templateSize);
        }

        public void SetSound(string tapAudio) {
            _tapSound = tapAudio;
        }

        public void SetSubscriptionIcon(bool enable) {
            if (_subscriptionIcon == null) {
                return;
            }

            _subscriptionIcon.ChangeActive(enable);
        }

        /// <summary>
        /// Calls while a bump is running are ignored, so repeated calls do not restart it.
        /// </summary>
        public void Bump() {
            if (_isBumpAnimating) {
                return;
            }

            _isBumpAnimating = true;
            _currentBumpTime = 0.0f;
        }

        private void UpdateBump() {
            if (!_isBumpAnimating) {
                return;
            }

            _currentBumpTime += Time.unscaledDeltaTime;
            if (_currentBumpTime >= _wholeAnimationTime) {
                // At the end of the animation the scale is snapped back to the start value.
                ResetBump();
                return;
            }

            // Time is normalized to 0..1 over the animation. With a 2 s animation and 0.5 s
            // elapsed, t is 0.25, the curve maps that to a blend factor, and the scale is lerped
            // from start to end by it.
            var time      = _currentBumpTime / _wholeAnimationTime;
            var evaluated = _animationCurve.Evaluate(time);
            var newScale  = Vector3.Lerp(_startScale, _endScale, evaluated);

            for (int i = 0, cnt = _objectsToAnimate.Count; i < cnt; i++) {
                _objectsToAnimate[i].transform.localScale = newScale;
            }
        }

        /// <summary>
        /// Stops the bump and puts every animated object back to the start scale.
        /// </summary>
        private void ResetBump() {
            _isBumpAnimating = false;
            _currentBumpTime = 0.0f;
            
            for (int i = 0, cnt = _objectsToAnimate.Count; i < cnt; i++) {
                _objectsToAnimate[i].localScale = _startScale;
            }
        }

        /// <summary>
        /// One serialized entry per button color; UpdateColor selects entries by matching Color.
        /// </summary>
        [Serializable]
        private class QLButtonColorInfo {
            public QLButtonColor Color;
            public Sprite        ActiveImage;
            public Sprite        ClickedImage;
            public Color         FontColor;
            public Material      FontMaterial;
            public Material      FontMaterialForSmallFonts;
        }
    }
}
