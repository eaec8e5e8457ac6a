/*
 * Runs a tutorial overlay that darkens the screen around one UI widget and adds a hand, arrow, tap
 * widget, title text and extra tap buttons. It has three highlight paths. HighlightElement frames
 * a widget with a sized sprite and four blockers. HighlightButtonElement clones the widget into a
 * panel above the shadow and wires the copy's button to the step's callback. HighlightRectElements
 * raises the real rects' canvas sorting above the shadow one frame later and lays an invisible tap
 * button over the first rect. Shared state ties these together: _cachedWidget, _pulledObject,
 * _rectInfos and the lists of disabled ScrollRects. Update keeps the clone, hand and frame on the
 * target each frame, and PutInWidget, HideWidgets and ResetAllUsedRectTransforms undo every
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
	
	


	/// <summary>
	/// Holds one highlight at a time; starting a new one reuses the same fields, so earlier state
	/// must be undone through PutInWidget or ResetAllUsedRectTransforms.
	/// </summary>
	public class QLTutorialHighlighter : MonoBehaviour
	{
		#region Private variables

		[SerializeField] private CanvasGroup _mainPanel;
		[SerializeField] private RectTransform _hand;
		[SerializeField] private RectTransform _arrow;
		[SerializeField] private Image _spriteRounded;
		[SerializeField] private Image _spriteRect;
		/// <summary>
		/// The four edge blockers are reparented under the active indicator sprite and offset by
		/// the widget's size, so they move with the frame.
		/// </summary>
		[SerializeField] private RectTransform _blockerTop;
		[SerializeField] private RectTransform _blockerLeft;
		[SerializeField] private RectTransform _blockerRight;
		[SerializeField] private RectTransform _blockerBottom;
		/// <summary>
		/// Single full blocker used in the button and rect modes instead of the four edge blockers.
		/// </summary>
		[SerializeField] private RectTransform _blockerSingle;
		[SerializeField] private CanvasGroup _buttonsPanel;
		/// <summary>
		/// Enabled only when taps outside the highlighted zone should be accepted (tapInZone
		/// false).
		/// </summary>
		[SerializeField] private List<Button> _bgButtons;
		[SerializeField] private RectTransform _tapWidget;
		[SerializeField] private RectTransform _customButton;
		[SerializeField] private GameObject _tapTextObject;
		[SerializeField] private CanvasGroup _tapTextCanvasGroup;
		[SerializeField] private TextMeshProUGUI _tapText;
		[SerializeField] private RectTransform _tapTitleTopPos;
		[SerializeField] private RectTransform _tapTitleBottomPos;

		[SerializeField] private GameObject _backgroundModeNormal;
		[SerializeField] private GameObject _backgroundModeRect;
		[SerializeField] private Button _blockerSingleButton;

		/// <summary>
		/// Current target; Update follows it with the hand, the frame and any clone.
		/// </summary>
		private RectTransform _cachedWidget;
		private Image _indicatorSprite;
		private Action _onClick;
		private bool _roundCorners;
		private bool _showHand;
		private bool _showTapWidget;
		private bool _showArrow;
		private bool _enableCustomButton;
		/// <summary>
		/// Clone made by PullOutWidget; destroyed in PutInWidget.
		/// </summary>
		private GameObject _pulledObject;
		private TweenBase _panelAnimation;
		/// <summary>
		/// ScrollRects inside the clone disabled by GetAndDisableDrags; HideWidgets re-enables
		/// them.
		/// </summary>
		private List<ScrollRect> _tempDrags;
		/// <summary>
		/// FindWidget retries while _currentPullTry &lt;= 5, so counting from 0 it waits and
		/// rescans up to six more times.
		/// </summary>
		private const int MAX_PULL_TRYS = 5;
		/// <summary>
		/// Ancestor ScrollRects switched off by DisableScrollRects; only those that were enabled
		/// are stored, so only those are re-enabled.
		/// </summary>
		private readonly List<ScrollRect> _disabledScrollRects = new List<ScrollRect>();
		/// <summary>
		/// Undo records for each rect changed by RegisterRect, consumed by
		/// ResetAllUsedRectTransforms.
		/// </summary>
		private readonly List<RectInfo> _rectInfos = new List<RectInfo>();
		private int _currentPullTry;
		private string _tempWidgetName;
		private string _tapTitle;
		private bool _isButton;
		private TextPosition _tapTitlePos;
		private ArrowPosition _currentArrowPosition;
		/// <summary>
		/// Gates the frame sprite in UpdateBackgroundPosition; set by HighlightElement, cleared by
		/// HideElement.
		/// </summary>
		private bool activeElements;
		private float _textOffset;
		private TweenBase _tapTextObjectFadeAnimation;

		#endregion Private variables

		private void OnDisable()
		{
			// Inside OnDisable, enabled is already false when the component itself was disabled,
			// so cleanup runs only when the GameObject is deactivated or destroyed.
			if (!enabled)
				return;

			// Skips cleanup once the game master is gone, for example during shutdown.
			if (GameMaster.Instance == null)
				return;

			PutInWidget();
		}
		private void UpdateBackgroundPosition()
		{
			// The button and rect modes use the single blocker and their own sorting, so the frame
			// is not drawn for them.
			if (_cachedWidget == null || _isButton)
				return;

			_indicatorSprite = _roundCorners ? _spriteRounded : _spriteRect;
			// Both sprites are set each frame, so HideElement takes effect on the next Update.
			_spriteRounded.gameObject.SetActive(activeElements && _roundCorners);
			_spriteRect.gameObject.SetActive(activeElements && !_roundCorners);

			// Despite the name this holds width and height; e.g. a 200x80 widget gives (200, 80).
			var width = new Vector2(_cachedWidget.rect.width, _cachedWidget.rect.height);
			var parent = _indicatorSprite.transform;

			var pos = _cachedWidget.position;
			pos.z = 0;

			// Reparenting happens once; checking only the top blocker assumes all four move
			// together.
			if (_blockerTop.parent != parent)
			{
				_blockerTop.SetParent(parent);
				_blockerBottom.SetParent(parent);
				_blockerLeft.SetParent(parent);
				_blockerRight.SetParent(parent);
			}

			// With the 200x80 example, top and bottom sit 80 up or down and left and right 200
			// sideways from the sprite.
			_blockerTop.anchoredPosition = new Vector2(0, width.y);
			_blockerBottom.anchoredPosition = new Vector2(0, -width.y);

			_blockerLeft.anchoredPosition = new Vector2(-width.x, 0);
			_blockerRight.anchoredPosition = new Vector2(width.x, 0);

			// Zeroes z after the anchored move so the blockers stay in the sprite's plane.
			_blockerTop.localPosition = new Vector3(_blockerTop.localPosition.x, _blockerTop.localPosition.y, 0);
			_blockerLeft.localPosition = new Vector3(_blockerLeft.localPosition.x, _blockerLeft.localPosition.y, 0);
			_blockerRight.localPosition = new Vector3(_blockerRight.localPosition.x, _blockerRight.localPosition.y, 0);
			_blockerBottom.localPosition = new Vector3(_blockerBottom.localPosition.x, _blockerBottom.localPosition.y, 0);

			// Side blockers are a fixed 640 wide and as tall as the widget, e.g. 640x80.
			_blockerLeft.sizeDelta = new Vector2(640, width.y);
			_blockerRight.sizeDelta = new Vector2(640, width.y);

			// Uses the widget's world position with z zeroed so the frame tracks moving or
			// scrolled widgets.
			_indicatorSprite.transform.position = pos;
			_indicatorSprite.rectTransform.sizeDelta = width;
		}
		/// <summary>
		/// Resets all flags used to show extra custom elements.
		/// Used when Highligter is initialized.
		/// </summary>
		public void ResetShowElements()
		{
			// Does not clear _cachedWidget or _onClick; callers set or clear those themselves.
			_tapTitle = null;
			_roundCorners = false;
			_showHand = false;
			_showArrow = false;
			_enableCustomButton = false;
			_tapTitle = null;
			_showTapWidget = false;
			_isButton = false;

			_spriteRounded.gameObject.SetActive(false);
			_spriteRect.gameObject.SetActive(false);

			if (_indicatorSprite != null)
				_indicatorSprite.gameObject.SetActive(false);
		}
		/// <summary>
		/// Block game background, useBlockerButton - blocker could jave has button (for highlighting button elements)
		/// </summary>
		/// <param name="useBlockerButton"></param>
		/// <param name="mode"></param>
		public void BlockBackground(bool useBlockerButton, BackgroundOpacityMode mode)
		{
			// When true, the single blocker replaces the four edge blockers and both background
			// modes stay off.
			_blockerBottom.gameObject.SetActive(!useBlockerButton);
			_blockerLeft.gameObject.SetActive(!useBlockerButton);
			_blockerRight.gameObject.SetActive(!useBlockerButton);
			_blockerTop.gameObject.SetActive(!useBlockerButton);

			_backgroundModeNormal.SetActive(mode == BackgroundOpacityMode.Normal && !useBlockerButton);
			_backgroundModeRect.SetActive(mode == BackgroundOpacityMode.Rect && !useBlockerButton);

			_blockerSingle.gameObject.SetActive(useBlockerButton);
			// The single blocker's button is enabled only when that blocker is hidden.
			_blockerSingleButton.enabled = !useBlockerButton;
			UUIBlocker.Enable(UUIBlockerType.Tutorial, useBlockerButton);

			// Hides both frame sprites; UpdateBackgroundPosition shows the right one again if the
			// mode and activeElements allow.
			_spriteRounded.gameObject.SetActive(false);
			_spriteRect.gameObject.SetActive(false);

			UpdateBackgroundPosition();
		}
		/// <summary>
		/// Highlights a list of rect elements by raising their canvas sorting above the shadow.
		/// The first rect becomes tappable and gets the hand.
		/// </summary>
		public void HighlightRectElements
		(
			TutorialElementType type,
			List<RectTransform> rectTransforms,
			TextPosition textPosition,
			string titleText,
			float textOffest,
			Action onClick
		)
		{
			// Restores rects from any earlier call before new ones are registered.
			ResetShowElements();
			ResetAllUsedRectTransforms();
			// A null or empty list ends the whole tutorial instead of showing an empty step.
			if (rectTransforms == null || rectTransforms.Count <= 0)
			{
				QLTutorialManager.Instance.ForceEndTutorial();
				Log.Message(MessageType.Warning, "tutorial - no rect transforms available to setup: ", type);
				return;
			}

			BlockBackground(true, BackgroundOpacityMode.Rect);

			// Registration waits one frame, owned by this component; the job then reads
			// rectTransforms, so the list must stay valid until then.
			GameMaster.Jobs.AddJob
			(
				Job.CreateDelayedFrames
				(
					1, () =>
					{
						// Only index 0 gets the tap area, the callback, ScrollRect disabling and
						// the hand; the others are only raised above the shadow.
						for (var i = 0; i < rectTransforms.Count; i++)
						{
							var rectTransform = rectTransforms[i];
							RegisterRect(rectTransform, i == 0, onClick);
						}

						_roundCorners = false;
						// Marks the button-like mode so UpdateBackgroundPosition leaves the frame
						// alone.
						_isButton = true;
						_tapTitlePos = textPosition;
						_tapTitle = titleText;
						_textOffset = textOffest;
						SetBackgroundButtons(false);
						ShowCustomWidgets();
					}, this
				)
			);
		}
		/// <summary>
		/// Highlights rect transform widget.
		/// Disables ScrollRects that contains rect transform
		/// </summary>
		public void HighlightRectElement
			(
				TutorialElementType elementType,
				RectTransform tutorialElementRectToHighlight,
				bool roundCorners,
				bool tapInZone,
				bool showTap,
				bool showArrow,
				TextPosition tapTitlePosition,
				string titleText,
				float textOffset
			)
		{
			// Ancestor ScrollRects are disabled first so the widget can't scroll away while
			// highlighted.
			DisableScrollRects(tutorialElementRectToHighlight);
			HighlightElement(elementType, tutorialElementRectToHighlight, roundCorners, tapInZone, showTap, showArrow, tapTitlePosition, titleText, textOffset);
		}
		/// <summary>
		/// Highlights transform widget.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="widgetTransform"></param>
		/// <param name="roundCorners"></param>
		/// <param name="tapInZone"></param>
		/// <param name="showTap"></param>
		/// <param name="showArrow"></param>
		/// <param name="textPos"></param>
		/// <param name="titleText"></param>
		/// <param name="textOffest"></param>
		public void HighlightElement
		(
			TutorialElementType type,
			Transform widgetTransform,
			bool roundCorners,
			bool tapInZone,
			bool showTap,
			bool showArrow,
			TextPosition textPos,
			string titleText,
			float textOffest
		)
		{
			// A transform without a RectTransform ends the tutorial.
			_cachedWidget = widgetTransform.GetComponent<RectTransform>();
			if (_cachedWidget == null)
			{
				QLTutorialManager.Instance.ForceEndTutorial();
				Log.Message(MessageType.Warning, "tutorial - cannot find widget: ", type);
				return;
			}

			_roundCorners = roundCorners;
			// Hand and tap widget are mutually exclusive: showTap replaces the hand.
			_showHand = !showTap;
			_showTapWidget = showTap;
			_showArrow = showArrow;
			// An extra custom button appears only when a tap is shown but the tap does not have to
			// land inside the zone.
			_enableCustomButton = showTap && !tapInZone;
			_tapTitle = titleText;
			_tapTitlePos = textPos;
			_textOffset = textOffest;
			_isButton = false;

			// The hand uses the Normal background; the tap widget uses Rect.
			BlockBackground(false, _showHand ? BackgroundOpacityMode.Normal : BackgroundOpacityMode.Rect);
			SetBackgroundButtons(!tapInZone);
			ShowCustomWidgets();
			// Set last, so the frame appears at the next UpdateBackgroundPosition, normally the
			// next Update.
			activeElements = true;
		}

		/// <summary>
		/// Highlights button, pulls out buttons as custom objects for tutorial
		/// </summary>
		/// <param name="type"></param>
		/// <param name="buttonWidget"></param>
		/// <param name="onClick"></param>
		/// <param name="roundCorners"></param>
		public void HighlightButtonElement(TutorialElementType type, RectTransform buttonWidget, Action onClick, bool roundCorners)
		{
			ResetShowElements();
			if (buttonWidget != null)
			{
				_cachedWidget = buttonWidget;
				_onClick = onClick;
				// FindButton clones the widget and needs both _cachedWidget and _onClick set
				// first; a null onClick makes it fail and ends the tutorial.
				if (FindButton())
				{
					_roundCorners = roundCorners;
					_showHand = true;
					_isButton = true;
					BlockBackground(true, BackgroundOpacityMode.Normal);
					SetBackgroundButtons(false);

					ShowCustomWidgets();
				}
				else
				{
					QLTutorialManager.Instance.ForceEndTutorial();
					Log.Message(MessageType.Warning, "tutorial - cannot copy button: ", type);
				}
			}
			else
			{
				QLTutorialManager.Instance.ForceEndTutorial();
				Log.Message(MessageType.Warning, "tutorial - no button specified: ", type);
			}
		}

		private void SetBackgroundButtons(bool enableButtons)
		{
			// Toggles only each Button component; the GameObjects stay active.
			for (var i = 0; i < _bgButtons.Count; i++)
			{
				_bgButtons[i].enabled = enableButtons;
			}
		}

		/// <summary>
		/// Coroutine that looks up a RectTransform by name; it is meant to be started with
		/// StartCoroutine.
		/// </summary>
		private IEnumerator FindWidget(string name, Action OnWidgetFound, Action OnWidgetNotFound)
		{
			// The short delay lets newly opened UI appear before the scan.
			yield return new WaitForSeconds(0.1f);
			var objects = FindObjectsOfType<RectTransform>();

			for (var i = 0; i < objects.Length; i++)
			{
				if (objects[i].name != name)
					continue;

				// Matches outside the horizontal screen range are skipped; with no main camera
				// screenPos is zero, so every match is skipped.
				var screenPos = Camera.main != null ? Camera.main.WorldToScreenPoint(objects[i].transform.position) : Vector3.zero;
				if (screenPos.x <= 0 || screenPos.x > Screen.width)
					continue;

				_cachedWidget = objects[i];
				OnWidgetFound?.Invoke();
				yield break;
			}

			// Retries only while nothing is cached; each retry waits 1 second and nests another
			// FindWidget call.
			if (_cachedWidget == null && _currentPullTry <= MAX_PULL_TRYS)
			{
				_currentPullTry++;
				yield return new WaitForSeconds(1);
				yield return FindWidget(name, OnWidgetFound, OnWidgetNotFound);
				yield break;
			}

			OnWidgetNotFound?.Invoke();
		}

		private void OnWidgetNotFound()
		{
			// Cleans up before ending, so no clone or raised rect stays behind.
			PutInWidget();
			QLTutorialManager.Instance.ForceEndTutorial();
			Log.Message(MessageType.Warning, "Can't find widget with name: ", _tempWidgetName);
		}

		private void ShowTapWidget()
		{
			if (!_showTapWidget)
			{
				_tapWidget.gameObject.SetActive(false);
				return;
			}

			_tapWidget.gameObject.SetActive(true);
			// The tap widget takes the hand's place, so the hand is hidden.
			_hand.gameObject.SetActive(false);
		}
		private void UpdateHandPosition(GameObject transformToFollow)
		{
			// With no target the hand is not moved and the quadrant becomes Unknown.
			if (transformToFollow == null)
			{
				_currentArrowPosition = ArrowPosition.Unknown;
				return;
			}

			var screenPos = Camera.main != null ? Camera.main.WorldToScreenPoint(transformToFollow.transform.position) : Vector3.zero;
			// Integer halves of the screen; e.g. at 1920x1080 the centre is (960, 540).
			var iScreenPosHalfX = Screen.width / 2;
			var iScreenPosHalfY = Screen.height / 2;

			var pos = transformToFollow.transform.position;
			var arrowPos = ArrowPosition.Unknown;

			// Picks the screen quadrant around the centre; a widget at (1500, 300) gives
			// BottomRight.
			if (screenPos.x >= iScreenPosHalfX && screenPos.y >= iScreenPosHalfY)
				arrowPos = ArrowPosition.TopRight;
			else if (screenPos.x >= iScreenPosHalfX && screenPos.y < iScreenPosHalfY)
				arrowPos = ArrowPosition.BottomRight;
			else if (screenPos.x < iScreenPosHalfX && screenPos.y < iScreenPosHalfY)
				arrowPos = ArrowPosition.BottomLeft;
			else if (screenPos.x < iScreenPosHalfX && screenPos.y >= iScreenPosHalfY)
				arrowPos = ArrowPosition.TopLeft;

			// These two assignments are replaced by the switch below for every quadrant.
			_hand.transform.localScale = screenPos.x >= iScreenPosHalfX ? Vector3.one : new Vector3(-1, 1, 1);
			_hand.transform.localScale = screenPos.x >= iScreenPosHalfX && screenPos.y >= iScreenPosHalfY
				? Vector3.one
				: new Vector3(1, -1, 1);
			_currentArrowPosition = arrowPos;

			// Mirrors the hand per quadrant, e.g. BottomRight gives (-1, 1, 1) and TopLeft gives
			// (1, -1, 1).
			switch (_currentArrowPosition)
			{
				case ArrowPosition.TopRight:
					_hand.transform.localScale = new Vector3(-1f, -1f, 1f);
					break;
				case ArrowPosition.BottomRight:
					_hand.transform.localScale = new Vector3(-1f, 1, 1f);
					break;
				case ArrowPosition.BottomLeft:
					_hand.transform.localScale = new Vector3(1, 1, 1f);
					break;
				case ArrowPosition.TopLeft:
					_hand.transform.localScale = new Vector3(1, -1, 1f);
					break;
			}
			// Places the hand at the widget's world position; the mirroring decides which way it
			// faces.
			_hand.transform.position = pos;
		}
		public void HideHand()
		{
			_hand.gameObject.SetActive(false);
		}
		private void ShowHand()
		{
			// Sets the hand to the current flag; positioning right away avoids a frame at the old
			// position before Update runs.
			_hand.gameObject.SetActive(_showHand);
			if (!_showHand)
				return;

			if (_cachedWidget != null)
			{
				UpdateHandPosition(_cachedWidget.gameObject);
			}
		}
		private void ShowArrow()
		{
			// Without a target the arrow keeps its previous state.
			if (_cachedWidget == null)
				return;
			_arrow.gameObject.SetActive(_showArrow);
		}

		private void PullOutWidget()
		{
			if (_cachedWidget == null)
				return;
			// The clone lives under this panel, which is drawn above the shadow.
			_buttonsPanel.gameObject.SetActive(true);
			var elementType = TutorialElementType.Unknown;
			// The first TutorialElementBehaviour's type is set to Unknown during Instantiate so
			// the copy carries Unknown, then restored on the original.
			var tutorialElement = _cachedWidget.gameObject.GetComponentInChildren<TutorialElementBehaviour>(true);
			if (tutorialElement != null)
			{
				elementType = tutorialElement.Type;
				tutorialElement.Type = TutorialElementType.Unknown;
			}
			else
			{
				Log.Message(MessageType.Warning, "cannot find tutorial element for object: ", _cachedWidget.name);
			}
			var obj = Instantiate(_cachedWidget.gameObject, Vector3.zero, Quaternion.identity);
			// The copy takes the panel's layer so the panel's camera renders it.
			ResourceLoader.SetLayer(obj.transform, _buttonsPanel.gameObject.layer);
			obj.transform.SetParent(_buttonsPanel.transform);
			obj.transform.localScale = _cachedWidget.transform.localScale;
			obj.transform.localPosition = Vector3.zero;
			// World position is copied after reparenting; Update keeps it aligned afterwards.
			obj.transform.position = _cachedWidget.transform.position;
			// Toggling off and on re-runs the copy's OnDisable and OnEnable after it is
			// reparented.
			obj.gameObject.SetActive(false);
			obj.gameObject.SetActive(true);
			if (tutorialElement != null)
			{
				tutorialElement.Type = elementType;
			}
			_pulledObject = obj;
		}

		private void PutInWidget()
		{
			// Restores raised rects even when no clone exists.
			_buttonsPanel.gameObject.SetActive(false);
			ResetAllUsedRectTransforms();
			// _cachedWidget is cleared only when a clone existed, so rect and widget modes keep
			// their target.
			if (_pulledObject == null)
				return;
			Destroy(_pulledObject);
			_cachedWidget = null;
			_pulledObject = null;
		}

		private bool FindButton()
		{
			// Must run first; the checks below read what PullOutWidget produced.
			PullOutWidget();

			if (_cachedWidget == null)
				return false;

			if (_pulledObject == null)
				return false;

			if (_onClick == null)
				return false;

			_tempWidgetName = _pulledObject.name;
			// A tap on the copy ends the highlighted step.
			_pulledObject.GetComponentInChildren<QLButton>()?.OnClick?.AddListener(() => _onClick?.Invoke());
			// Stops ScrollRects inside the copy so it can't scroll or drag.
			GetAndDisableDrags(_pulledObject);
			return true;
		}

		private void GetAndDisableDrags(GameObject objectWithDrags)
		{
			// Replaces _tempDrags; drags listed by an earlier call are not re-enabled here.
			ScrollRect[] tempDrags = null;

			if (objectWithDrags != null)
			{
				// GetComponentsInChildren returns an empty array rather than null when nothing is
				// found, so the list may be empty.
				tempDrags = objectWithDrags.GetComponentsInChildren<ScrollRect>();
			}

			if (tempDrags != null)
			{
				_tempDrags = new List<ScrollRect>(tempDrags);
			}
			else
			{
				_tempDrags = null;
			}

			if (_tempDrags != null)
			{
				for (var i = 0; i < _tempDrags.Count; i++)
				{
					_tempDrags[i].enabled = false;
				}
			}
		}

		private void ShowCustomWidgets()
		{
			// ShowHand must run before ShowTapWidget, which hides the hand when the tap widget is
			// on.
			ShowHand();
			ShowArrow();
			ShowTapWidget();
			ShowTapText();
			EnableCustomButton();
		}
		private void ShowTapText()
		{
			// A null or empty title hides the text and skips the fade.
			_tapTextObject.SetActive(!string.IsNullOrEmpty(_tapTitle));
			if (string.IsNullOrEmpty(_tapTitle))
				return;
			// Starts fully transparent and fades to 1 over 0.9 s.
			_tapTextCanvasGroup.alpha = 0f;
			_tapTitleBottomPos.gameObject.Activate();
			_tapTitleTopPos.gameObject.Activate();
			// Parents the text under the top or bottom anchor, then moves it up by _textOffset
			// (negative values move it down).
			_tapTextObject.transform.SetParent(_tapTitlePos == TextPosition.Bottom ? _tapTitleBottomPos : _tapTitleTopPos);
			var localPosition = Vector3.zero;
			localPosition.y += _textOffset;
			_tapTextObject.transform.localPosition = localPosition;
			_tapTextObject.transform.localScale = Vector3.one;
			_tapText.text = _tapTitle;
			// Stops an earlier fade so two tweens don't drive the same alpha.
			if (_tapTextObjectFadeAnimation != null && _tapTextObjectFadeAnimation.IsPlaying())
			{
				_tapTextObjectFadeAnimation.Stop();
			}
			_tapTextObjectFadeAnimation = new TweenCanvasGroupAlpha(_tapTextCanvasGroup, _tapTextCanvasGroup.alpha, 1)
			{
				Time = 0.9f,
				OnFinish = () =>
				{
					_tapTextObjectFadeAnimation.Stop();
				}
			};
			_tapTextObjectFadeAnimation.Play();
		}

		private void EnableCustomButton()
		{
			_customButton.gameObject.SetActive(_enableCustomButton);
		}

		private void AnimateOut(Action onFinish)
		{
			// A second call during the fade is ignored and its onFinish never runs.
			if (_panelAnimation != null && _panelAnimation.IsPlaying())
			{
				Debug.LogWarning("AnimateOut is currently playing");
				return;
			}

			// Fades to 0.01 over 0.4 s, then deactivates the panel; IsVisible reports false from
			// then on.
			_panelAnimation = new TweenCanvasGroupAlpha(_mainPanel, _mainPanel.alpha, 0.01f)
			{
				Time = 0.4f,
				OnFinish = () =>
				{
					onFinish?.Invoke();
					_panelAnimation.Stop();
					_mainPanel.gameObject.Deactivate();
				}
			};
			_panelAnimation.Play();
		}

		private void HideWidgets()
		{
			// Destroys the clone and restores rects before the clone's drags are re-enabled.
			PutInWidget();
			_onClick = null;
			_tapWidget.gameObject.Deactivate();
			_customButton.gameObject.Deactivate();

			_tapTitleBottomPos.gameObject.Deactivate();
			_tapTitleTopPos.gameObject.Deactivate();

			if (_tempDrags != null)
			{
				for (var i = 0; i < _tempDrags.Count; i++)
				{
					// Skips ScrollRects that were destroyed, for example along with the clone.
					if (_tempDrags[i] == null)
						continue;
					_tempDrags[i].enabled = true;
				}

				_tempDrags = null;
			}
		}

		public void Close()
		{
			HideWidgets();
			QLTutorialManager.Instance.CloseHighlight(true);
		}

		/// <summary>
		/// Unlike HighlightButtonElement it needs _cachedWidget already set and only shows the hand
		/// after cloning.
		/// </summary>
		private void OnButtonFound(Action onClick, bool roundCorners)
		{
			if (_cachedWidget == null)
				return;
			_onClick = onClick;
			_roundCorners = roundCorners;
			_showHand = true;
			_isButton = true;
			BlockBackground(true, BackgroundOpacityMode.Normal);
			SetBackgroundButtons(false);
			if (FindButton())
			{
				ShowHand();
			}
			else
			{
				Log.Message(MessageType.Warning, "tutorial  - can't find button with name: ", _tempWidgetName);
				QLTutorialManager.Instance.ForceEndTutorial();
			}
		}

		/// <summary>
		/// Keeps the title and arrow settings from earlier, since ShowCustomWidgets reuses the
		/// stored fields.
		/// </summary>
		private void OnWidgetFound(bool roundCorners, bool tapInZone, bool showTap)
		{
			if (_cachedWidget == null)
				return;

			_roundCorners = roundCorners;
			_showHand = true;
			_showTapWidget = showTap;
			BlockBackground(false, BackgroundOpacityMode.Normal);
			SetBackgroundButtons(!tapInZone);

			ShowCustomWidgets();
		}

		private void Update()
		{
			// Keeps the clone over the original if the original moves.
			if (_pulledObject != null && _cachedWidget != null)
				_pulledObject.transform.position = _cachedWidget.transform.position;
			if (_cachedWidget != null)
				UpdateHandPosition(_cachedWidget.gameObject);
			// Runs every frame, so the frame follows the target; it returns at once in the button
			// and rect modes.
			UpdateBackgroundPosition();
		}

		public bool IsVisible()
		{
			// Counts as visible only when nearly opaque, so a panel mid-fade or faded to 0.01 is
			// not.
			return _mainPanel.alpha > 0.99f;
		}
		private void RegisterRect(RectTransform rect, bool isMainRect, Action onClick = null)
		{
			if (rect == null)
				return;
			// The record is added before setup so that a later reset undoes it even if setup stops
			// partway.
			var info = new RectInfo {Rect = rect};
			_rectInfos.Add(info);
			SetupTutorialElementCanvas(rect, ref info);

			if (isMainRect)
			{
				DisableScrollRects(rect);
				SetupTutorialElementButton(rect, ref info, onClick);
			}
		}

		private void SetupTutorialElementCanvas(RectTransform rect, ref RectInfo info)
		{
			// One above the tutorial base order puts the rect above the shadow; the tap area uses
			// base+50.
			var newOrder = QLTutorialManager.Instance.GetBaseSortingOrder() + 1; //we need to be above the shadow
			var canvas = rect.GetComponent<Canvas>();
			var prevPos = rect.transform.localPosition;
			// z of -1 lifts the rect slightly toward the camera.
			prevPos.z = -1;
			rect.transform.localPosition = prevPos; //a little above shadow
			if (canvas != null)
			{
				// Saves the old order only when the canvas already overrode sorting; otherwise the
				// reset just turns overriding off.
				if (canvas.overrideSorting)
					info.InitialSortingOrder = canvas.sortingOrder;

				canvas.overrideSorting = true;
				canvas.sortingOrder = newOrder;
			}
			else
			{
				var newCanvas = rect.gameObject.AddComponent<Canvas>();
				newCanvas.overrideSorting = true;
				newCanvas.sortingOrder = newOrder;
				// Records the added canvas so the reset destroys it instead of restoring values.
				info.CreatedCanvas = newCanvas;

				var splitter = rect.GetComponent<QLHierarchySplitter>();
				if (splitter != null)
				{
					splitter.Unsplit();
				}
			}
		}

		private void DisableScrollRects(RectTransform rect)
		{
			// Clearing first means only the latest main rect's ancestors are tracked.
			_disabledScrollRects.Clear();
			var parent = rect.parent;
			while (parent != null)
			{
				var scrollRect = parent.GetComponent<ScrollRect>();
				// Only enabled ScrollRects are disabled and stored, so ones that were already off
				// stay off after the reset.
				if (scrollRect != null && scrollRect.enabled)
				{
					scrollRect.enabled = false;
					_disabledScrollRects.Add(scrollRect);
				}

				parent = parent.parent;
			}
		}

		private void SetupTutorialElementButton(RectTransform rect, ref RectInfo info, Action onClick)
		{
			var rectPrevPos = rect.transform.localPosition;
			rectPrevPos.z = -1;
			rect.transform.localPosition = rectPrevPos;
			// Must run before info.OnRectTap is read below, because this is where it is created.
			SetupOnClickEvents(rect, ref info, onClick);

			//tap rect
			var buttonGO = new GameObject();
			var button = buttonGO.AddComponent<RectTransform>();
			button.SetParent(rect);
			button.localScale = Vector3.one;
			button.anchorMin = new Vector2(0.5f, 0.5f);
			button.anchorMax = new Vector2(0.5f, 0.5f);
			button.anchoredPosition = Vector2.zero;
			// Centred tap area 10 units larger in each dimension, e.g. a 200x80 rect gets 210x90.
			button.SetUISize(rect.rect.width + 10f, rect.rect.height + 10f);

			// Its own canvas, raycaster and empty graphic let the invisible area take taps above
			// the highlighted content.
			var buttonCanvas = buttonGO.AddComponent<Canvas>();
			buttonGO.AddComponent<GraphicRaycaster>();
			buttonGO.AddComponent<EmptyGraphic>();

			info.CreatedTapTransform = button;

			buttonCanvas.overrideSorting = true;
			buttonCanvas.sortingOrder = QLTutorialManager.Instance.GetBaseSortingOrder() + 50;

			_cachedWidget = null;
			_pulledObject = null;
			_showHand = true;

			// Making the rect the target lets Update move the hand; _pulledObject stays null so no
			// clone is moved.
			_cachedWidget = rect;
			UpdateHandPosition(_cachedWidget.gameObject);

			var buttonComponent = buttonGO.AddComponent<Button>();
			// Captures the current event object so the listener works after the reset nulls the
			// field.
			var tmpButtonOnClick = info.OnRectTap;
			buttonComponent.onClick.AddListener(() =>
			{
				if (tmpButtonOnClick == null)
					return;

				tmpButtonOnClick.Invoke();
				// After one tap every rect change is undone, including destroying this tap area.
				ResetAllUsedRectTransforms();
			});
		}

		private void SetupOnClickEvents(RectTransform rect, ref RectInfo info, Action onClick)
		{
			// Tap forwarding order: a QLButton in children first, then a Button on the rect
			// itself, then forwarding pointer events to a child.
			var extendedButton = rect.GetComponentInChildren<QLButton>();
			if (extendedButton != null)
			{
				var tmpOnClick = extendedButton.OnClick;
				info.OnRectTap = new Button.ButtonClickedEvent();
				info.OnRectTap.AddListener(() =>
				{
					if (tmpOnClick != null)
						tmpOnClick.Invoke();
				});
			}

			Button button = null;
			if (extendedButton == null)
			{
				button = rect.GetComponent<Button>();
				if (button != null)
				{
					var tmpOnClick = button.onClick;
					info.OnRectTap = new Button.ButtonClickedEvent();
					info.OnRectTap.AddListener(() =>
					{
						if (tmpOnClick != null)
							tmpOnClick.Invoke();
					});
				}
			}

			// Ensures the event exists so the pointer forwarding and onClick below have something
			// to attach to.
			if (info.OnRectTap == null)
				info.OnRectTap = new Button.ButtonClickedEvent();

			// For plain rects a tap sends pointer down and then pointer up, each to the last
			// direct child that handles it.
			if (extendedButton == null && button == null)
				AssignPointerDownEventHandlers(rect, ref info);

			if (extendedButton == null && button == null)
				AssignPointerUpEventHandlers(rect, ref info);

			// The step callback is added last, so it runs after the widget's own handler.
			if (onClick != null)
			{
				if (onClick != null)
					info.OnRectTap.AddListener(() => { onClick(); });
			}
		}

		private void AssignPointerDownEventHandlers(RectTransform rect, ref RectInfo info)
		{
			//assign pointer down event handler to the closest child of rect
			var childCount = rect.childCount;
			//we're iterating in reverse here, because it's more probable to met pointer down handler of a child at the end of childs array
			for (var i = childCount - 1; i >= 0; i--)
			{
				var child = rect.GetChild(i);
				var assigned = TryAssignPointerDown(child.gameObject, info.OnRectTap);
				if (assigned)
					break;
			}
		}

		private bool TryAssignPointerDown(GameObject child, Button.ButtonClickedEvent eventListeners)
		{
			// Looks only at the child itself, not at its descendants.
			var component = child.GetComponent<IPointerDownHandler>();
			if (component == null)
				return false;

			var func = ExecuteEvents.pointerDownHandler;
			eventListeners.AddListener(() =>
			{
				// Skips children destroyed since registration.
				if (child == null || child.Destroyed())
					return;

				// Sends a new PointerEventData with default fields, so position and button are not
				// set.
				ExecuteEvents.Execute(child, new PointerEventData(EventSystem.current), func);
			});
			return true;
		}
		private void AssignPointerUpEventHandlers(RectTransform rect, ref RectInfo info)
		{
			//the same as DOWN - assign pointer up event handler to the closest child of rect
			var childCount = rect.childCount;

			//we'r iterating in reverse here, because it's more probable to met pointer up handler of a child at the end of childs array
			for (var i = childCount - 1; i >= 0; i--)
			{
				var child = rect.GetChild(i);
				var assigned = TryAssignPointerUp(child.gameObject, info.OnRectTap);
				if (assigned)
					break;
			}
		}

		private bool TryAssignPointerUp(GameObject child, Button.ButtonClickedEvent eventListeners)
		{
			var component = child.GetComponent<IPointerUpHandler>();
			if (component == null)
				return false;
			var func = ExecuteEvents.pointerUpHandler;
			eventListeners.AddListener(() =>
			{
				if (child == null || child.Destroyed())
					return;

				ExecuteEvents.Execute(child, new PointerEventData(EventSystem.current), func);
			});
			return true;
		}

		private void ResetAllUsedRectTransforms()
		{
			// Ancestor ScrollRects are restored before the per-rect canvases.
			EnableDisabledScrollRects();

			for (int i = 0, iMax = _rectInfos.Count; i < iMax; i++)
			{
				// RectInfo is a class, so the reset changes the stored record itself.
				var info = _rectInfos[i];
				ResetChangedOrCreatedCanvas(ref info);
				ResetTapableRectArea(ref info);
			}

			// Clears the list so a second reset does nothing.
			_rectInfos.Clear();
		}

		private void ResetTapableRectArea(ref RectInfo rectInfo)
		{
			// Only the main rect has a tap area, so only it has OnRectTap cleared here.
			if (rectInfo.CreatedTapTransform == null)
				return;
			Destroy(rectInfo.CreatedTapTransform.gameObject);
			rectInfo.CreatedTapTransform = null;

			if (rectInfo.OnRectTap != null)
			{
				rectInfo.OnRectTap.RemoveAllListeners();
				rectInfo.OnRectTap = null;
			}
		}

		private void ResetChangedOrCreatedCanvas(ref RectInfo rectInfo)
		{
			if (rectInfo == null)
			{
				Log.Message(MessageType.Debug, "Tutorial: rectInfo is null");
				return;
			}

			if (rectInfo.CreatedCanvas != null)
			{
				// A canvas this code added is removed completely, and there is nothing else to
				// restore.
				Destroy(rectInfo.CreatedCanvas);
				rectInfo.CreatedCanvas = null;
				return;
			}

			if (rectInfo.Rect == null || rectInfo.Rect.Destroyed())
			{
				Log.Message(MessageType.Debug, "Tutorial: rectInfo.Rect is null");
				return;
			}

			var c = rectInfo.Rect.GetComponent<Canvas>();
			if (c == null || c.Destroyed())
			{
				return;
			}

			// No saved order means the canvas did not override sorting before, so overriding is
			// switched off again.
			if (rectInfo.InitialSortingOrder == null)
			{
				c.overrideSorting = false;
				return;
			}

			c.overrideSorting = true;
			c.sortingOrder = rectInfo.InitialSortingOrder.Value;
		}

		private void EnableDisabledScrollRects()
		{
			// Returns early when nothing was disabled.
			if (_disabledScrollRects == null || _disabledScrollRects.Count <= 0)
				return;

			foreach (var scrollRect in _disabledScrollRects.Each())
			{
				// Skips ScrollRects destroyed in the meantime.
				if (scrollRect == null || scrollRect.Destroyed())
					continue;
				scrollRect.enabled = true;
			}

			_disabledScrollRects.Clear();
		}
		public void HideElement()
		{
			// Hides the frame sprite from the next UpdateBackgroundPosition without touching the
			// other widgets.
			activeElements = false;
		}
		#region Supporting classes

		/// <summary>
		/// Screen quadrant of the target relative to the screen centre; it decides the hand's
		/// mirroring.
		/// </summary>
		private enum ArrowPosition
		{
			Unknown = 0,
			TopRight = 1,
			BottomRight = 2,
			BottomLeft = 3,
			TopLeft = 4
		}
		/// <summary>
		/// Chooses which background object BlockBackground shows when the edge blockers are in use.
		/// </summary>
		public enum BackgroundOpacityMode
		{
			Normal,
			Rect
		}

		/// <summary>
		/// Undo record for one rect changed in the rect-highlight mode.
		/// </summary>
		private class RectInfo
		{
			public RectTransform Rect;

			/// <summary>
			/// Null when the rect's canvas did not override sorting before highlighting.
			/// </summary>
			public int? InitialSortingOrder;

			/// <summary>
			/// Invisible tap area added over the main rect; null for the other rects.
			/// </summary>
			public RectTransform CreatedTapTransform;
			public Canvas CreatedCanvas;
			/// <summary>
			/// Combined tap event: the widget's own click or pointer forwarding, then the step
			/// callback.
			/// </summary>
			public Button.ButtonClickedEvent OnRectTap;
		}

		#endregion Supporting classes
	}
}
