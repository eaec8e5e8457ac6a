/*
 * Keeps a top-bar element horizontally between the leftmost and rightmost of a list of event
 * markers, shows a countdown for an event tab, and loads that tab's graphic asynchronously.
 * SetupEventTab resets the view to its loading state, stops running tweens, destroys the old
 * graphic and requests a new one. The graphic callback instantiates the result, fades the graphic
 * in and fades the loading group out. Update rewrites the timer text only when the whole-second
 * count changes. LateUpdate clamps the position to the markers' x range, dropping destroyed
 * markers, and hides the main group when the position is off screen.
 */
#region

using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

#endregion

namespace Questland
{
	public class QLFollowableTopBarObject : MonoBehaviour
	{
		/// <summary>
		/// Fade durations for the graphic fade-in and the loading fade-out tweens.
		/// </summary>
		private const float TWEEN_ALPHA_TIME = 0.35F;
		private const float LOADING_FADE_TIME = 0.1f;
		private const string TAG_EVENT_WILL_END = "I_EVENT_WILL_END";
		private const string TIMER_FORMAT = "{0} {1} {2}";
		[SerializeField] private CanvasGroup _mainCanvasGroup;
		[SerializeField] private TextMeshProUGUI _timerLabel;
		[SerializeField] private CanvasGroup _loadingGameObject;
		[SerializeField] private CanvasGroup _graphicParent;
		private EventTab _eventTab;
		private List<QLEventMarkerBehaviour> _markersToFollow;
		private float _yPosition;
		/// <summary>
		/// Whole-second count last written to the label; Update compares against it so the text is
		/// formatted once per second rather than every frame.
		/// </summary>
		private int _lastSeconds;
		private GameObject _spawnedGraphic;
		private Tornelia.Stone.TweenBase _graphicFadeInTween;
		private Tornelia.Stone.TweenBase _loadingFadeOutTween;

		public void SetupEventTab(EventTab tab, List<QLEventMarkerBehaviour> markersToFollow)
		{
			// Selecting the tab that is already shown is ignored, so the graphic is not reloaded.
			// A null tab still clears the current graphic; SetupGrahic then returns without a
			// request and the loading group stays enabled.
			if (_eventTab != null &&
			    tab != null &&
			    _eventTab.Id == tab.Id)
			{
				return;
			}
			_loadingGameObject.Enable();
			_graphicParent.Disable();
			RemoveTween(ref _loadingFadeOutTween);
			RemoveTween(ref _graphicFadeInTween);
			
			if (_spawnedGraphic != null && _spawnedGraphic.gameObject)
			{
				Destroy(_spawnedGraphic.gameObject);
			}
			_eventTab = tab;
			_markersToFollow = markersToFollow;

			SetupGrahic();
		}

		private void Update()
		{
			// With no tab, or a tab where HasNoobWeek is set, the timer text is cleared and the
			// countdown is skipped.
			if (_eventTab == null || _eventTab.HasNoobWeek)
			{
				if (_timerLabel.text != string.Empty)
				{
					_timerLabel.text = string.Empty;
				}
			}

			if (_eventTab == null || _eventTab.HasNoobWeek)
			{
				return;
			}

			int currentSeconds = (int) _eventTab.SecondsLeft;

			if (_lastSeconds == currentSeconds)
			{
				return;
			}

			_lastSeconds = currentSeconds;
			if (_lastSeconds <= 0)
			{
				_timerLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_ENDED");
				return;
			}
            
			// Builds the label from three space-separated parts: the "will end" text, the timer
			// icon string and the remaining time.
			_timerLabel.text = string.Format(TIMER_FORMAT,
				Lexicon.GetByTextTag(TAG_EVENT_WILL_END),
				QLTextIconGetter.GetIconString(QLTextIconType.Timer),
				StringFormatter.TimeWithSymbols(_lastSeconds));
		}

		private void LateUpdate()
		{
			if (_markersToFollow == null || _markersToFollow.Count <= 0)
			{
				if (_mainCanvasGroup.IsActive())
				{
					_mainCanvasGroup.Disable();
				}
                
				return;
			}
			// The x coordinate starts at 0 and is clamped into [min, max] of the marker x
			// positions. Markers at 3 and 8 give x = 3; markers at -5 and -2 give x = -2; markers
			// at -4 and 6 leave x at 0.
			Vector2 newPosition = new Vector2(0f, transform.position.y);
			float minPossibleX = GetMinimumPossibleX();

			if (minPossibleX >= newPosition.x)
			{
				newPosition.x = minPossibleX;
				SetPosition(newPosition);
				return;
			}
			// The maximum is only computed when the minimum did not already decide the position.
			float maxPossibleX = GetMaximumPossibleX();
            
			if (maxPossibleX <= newPosition.x )
			{
				newPosition.x = maxPossibleX;
				SetPosition(newPosition);
				return;
			}
			SetPosition(newPosition);
		}

		private void SetPosition(Vector2 position)
		{
			transform.position = position;
			// The object is moved even when off screen, but the main group is only shown while
			// QLUIUtils.IsInScreenRange accepts the position.
			if (!QLUIUtils.IsInScreenRange(position))
			{
				if (_mainCanvasGroup.IsActive())
				{
					_mainCanvasGroup.Disable();
				}
                
				return;
			}

			if (!_mainCanvasGroup.IsActive())
			{
				_mainCanvasGroup.Enable();
			}
		}

		private float GetMinimumPossibleX()
		{
			float minimumX = float.MaxValue;

			// Iterates backwards so RemoveAt on destroyed markers does not skip entries. This
			// pruning mutates the list passed in through SetupEventTab.
			for (int index = _markersToFollow.Count - 1; index >= 0; index--)
			{
				if (_markersToFollow[index] == null)
				{
					_markersToFollow.RemoveAt(index);
					continue;
				}
				minimumX = Mathf.Min(minimumX, _markersToFollow[index].transform.position.x);
			}
			return minimumX;
		}

		private float GetMaximumPossibleX()
		{
			float maximumX = float.MinValue;
			for (int index = _markersToFollow.Count - 1; index >= 0; index--)
			{
				if (_markersToFollow[index] == null)
				{
					_markersToFollow.RemoveAt(index);
					continue;
				}
				maximumX = Mathf.Max(maximumX, _markersToFollow[index].transform.position.x);
			}
			return maximumX;
		}

		private void SetupGrahic()
		{
			if (_eventTab == null)
			{
				return;
			}

			// Captures the requested tab id. A callback that arrives after the tab changed, or
			// after this object was destroyed, is dropped, so a late graphic never lands on the
			// wrong tab.
			int tmpId = _eventTab.Id;
			_eventTab.GetTabTopGraphic((go) =>
			{
				if (this == null ||
				    this.Destroyed() ||
				    transform == null ||
				    gameObject == null ||
				    _eventTab == null ||
				    _eventTab.Id != tmpId)
				{
					return;
				}

				if (go == null)
				{
					GLog.Warning("Event Tab prefab is null can't instantiate null object");
					return;
				}

				_spawnedGraphic = Instantiate(go, _graphicParent.transform, false);
				if (_spawnedGraphic == null)
				{
					GLog.Warning("Cannot instantiate event tab graphic gameobject");
					return;
				}
				CreateTween();
				DisableLoading();
			});
		}

		private void DisableLoading()
		{
			RemoveTween(ref _loadingFadeOutTween);
			// Fades the loading group from its current alpha to 0, then deactivates its
			// GameObject, guarded against this object being destroyed meanwhile.
			_loadingFadeOutTween = new Tornelia.Stone.TweenCanvasGroupAlpha(_loadingGameObject, _loadingGameObject.alpha, 0)
			{
				Time = LOADING_FADE_TIME,
				Creator = this,
				Easing = Tornelia.Stone.TweenEasing.CreateSimple(Tornelia.Stone.EasingType.EaseOut),
				OnFinish = () =>
				{
					if (this == null ||
					    this.Destroyed() ||
					    transform == null ||
					    gameObject == null)
					{
						return;
					}
					_loadingGameObject.gameObject.Deactivate();
				}
			};
			_loadingFadeOutTween.Play();
		}

		private void CreateTween(Action onFinish = null)
		{
			RemoveTween(ref _graphicFadeInTween);
			// Fades the graphic parent from its current alpha to 1 and only then calls Enable on
			// it, after the optional callback.
			_graphicFadeInTween = new Tornelia.Stone.TweenCanvasGroupAlpha(_graphicParent, _graphicParent.alpha, 1f)
			{
				Time = TWEEN_ALPHA_TIME,
				Creator = this,
				Easing = Tornelia.Stone.TweenEasing.CreateSimple(Tornelia.Stone.EasingType.EaseOut),
				OnFinish = () =>
				{
					if (this == null ||
					    this.Destroyed() ||
					    transform == null ||
					    gameObject == null)
					{
						return;
					}
					onFinish?.Invoke();
					_graphicParent.Enable();
				}
			};
			_graphicFadeInTween.Play();
		}

		/// <summary>
		/// Stops the tween, unregisters it from TweensManager and nulls the caller's field, so
		/// calling it again on the same field does nothing.
		/// </summary>
		private void RemoveTween(ref Tornelia.Stone.TweenBase tween)
		{
			if (tween == null)
			{
				return;
			}

			tween.Stop();
			Tornelia.Stone.TweensManager.RemoveAnimation(tween);
			tween = null;
		}
	}
}
