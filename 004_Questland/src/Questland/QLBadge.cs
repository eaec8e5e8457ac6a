/*
 * Shows a small notification badge on a UI element and keeps it current by re-evaluating
 * caller-supplied delegates whenever one of its registered game events fires. CreateBadge
 * validates a Config, instantiates the badge prefab under the config's parent and passes the
 * delegates to Show, which subscribes to the events and evaluates at once. Each evaluation walks a
 * fixed priority chain (done, exclamation, inactive counter, counter, new text) and stops at the
 * first stage that reports something. Sync delegates answer immediately, while async ones continue
 * the chain from their callback. SetupValues then picks which child element and background sprite
 * to show, and Update loops a scale and rotation wobble while the badge is visible.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;

namespace Questland
{
	public class QLBadge : MonoBehaviour
	{
		[Header("Badge Animation")]
		[SerializeField]
		private float _animationTimeMin;
		[SerializeField]
		private float _animationTimeMax;
		[SerializeField]
		private AnimationCurve _scaleAnimation;
		[SerializeField]
		private AnimationCurve _rotationAnimation;
		[SerializeField]
		private Vector3 _startRotation;
		[SerializeField]
		private Vector3 _endRotation;
		[SerializeField]
		private Vector3 _startScale;
		[SerializeField]
		private Vector3 _endScale;

		[Space]
		[Header("Badge Configuration")]
		[SerializeField]
		private Image _exclemationMark;
		[SerializeField]
		private TextMeshProUGUI _count;
		[SerializeField]
		private TextMeshProUGUI _new;
		[SerializeField]
		private Image _background;
		[SerializeField]
		private Sprite _inactiveBadgeBackground;
		[SerializeField]
		private Sprite _activeBadgeBackground;
		[SerializeField]
		private GameObject _doneIcon;
		[SerializeField]
		private GameObject _exclamationIcon;
		[SerializeField]
		private Color _normalColor;
		[SerializeField]
		private Color _highlightedColor;

		private bool _isAnimated;

		/// <summary>
		/// Whether the shown badge plays its attention animation.
		/// </summary>
		public bool IsAnimated
		{
			get { return _isAnimated; }
			set { _isAnimated = value; }
		}
		/// <summary>
		/// Length in seconds of one animation loop. Awake replaces the default 5 with a random
		/// value between the serialized min and max, so separate badges generally loop at different
		/// rates.
		/// </summary>
		private float _animationTime = 5f;
		private QLBadgeCounter _counterDelegate;
		private QLBadgeExclemationMark _exclemationDelegate;
		private QLBadgeCounterAsync _counterDelegateAsync;
		private QLBadgeExclemationMarkAsync _exclemationDelegateAsync;

		private QLBadgeDone _doneDelegate;
		private QLBadgeDoneAsync _doneDelegateAsync;
		private QLBadgeNewText _newTextDelegate;

		private QLBadgeCounter _inactiveCounterDelegate;
		private QLBadgeCounterAsync _inactiveCounterDelegateAsync;
		private int _counterValue;
		private int _inactiveCounterValue;
		private bool _isExclamationActive;
		private bool _isDoneActive;
		private bool _isNewActive;
		private bool _isHighlighted;
		/// <summary>
		/// Set once in Awake from the battery-saving setting and not re-read afterwards, so
		/// toggling that setting only affects badges created later.
		/// </summary>
		private bool _shouldAnimate;

		private float _currentTime;
		private CanvasGroup _canvasGroup;
		/// <summary>
		/// Starts empty, so the OnEnable that runs during instantiation, before Show, subscribes to
		/// nothing. The set is kept so that re-enabling the badge restores the same subscription.
		/// </summary>
		private HashSet<GameEventType> _registeredEvents = new HashSet<GameEventType>();

		/// <summary>
		/// Mirrors the last ActivateBadge call; Update animates only while this is true.
		/// </summary>
		private bool _active = true;

		public class Config
		{
			public Transform Parent;
			public HashSet<GameEventType> Events;
			public QLBadgeCounter CounterDelegate;
			public QLBadgeExclemationMark ExclemationDelegate;
			public QLBadgeCounterAsync CounterDelegateAsync;
			public QLBadgeExclemationMarkAsync ExclemationDelegateAsync;
			public QLBadgeDone DoneDelegate;
			public QLBadgeDoneAsync DoneDelegateAsync;
			public QLBadgeNewText NewTextDelegate;
			public QLBadgeCounter InactiveCounterDelegate;
			public QLBadgeCounterAsync InactiveCounterDelegateAsync;
			/// <summary>
			/// Selects the highlighted colour instead of the normal colour for the "new" label when
			/// that label is shown.
			/// </summary>
			public bool NewTextHighlight;
			/// <summary>
			/// Asks for the look of a badge on something not usable yet.
			/// </summary>
			public bool InactiveBadge;

			/// <summary>
			/// Returns false and logs (info in production, warning otherwise) in any of these
			/// cases: Parent is missing, Events is null or empty, no counter, exclamation, done or
			/// new-text delegate is set, or a kind has both its sync and async delegate. An
			/// inactive counter delegate alone does not make a valid badge.
			/// </summary>
			public bool Check()
			{
				Action<string> logger = (message) =>
				{
					if (GameplaySettings.IsProd())
					{
						GLog.Info(message);
					}
					else
					{
						GLog.Warning(message);
					}
				};

				if (Parent == null)
				{
					logger("badge parent is null");
					return false;
				}

				if (Events == null || Events.Count == 0)
				{
					logger("badge events are null or empty");
					return false;
				}

				var hasCounter = CounterDelegate != null || ExclemationDelegate != null || 
				                 CounterDelegateAsync != null || ExclemationDelegateAsync != null;
				var hasDone = DoneDelegate != null || DoneDelegateAsync != null;
				var isText = NewTextDelegate != null;
				if (!hasCounter && !hasDone && !isText)
				{
					logger("badge with unknown type (no delegates)");
					return false;
				}

				if (CounterDelegate != null && CounterDelegateAsync != null ||
				    ExclemationDelegate != null && ExclemationDelegateAsync != null ||
				    DoneDelegate != null && DoneDelegateAsync != null ||
				    InactiveCounterDelegate != null && InactiveCounterDelegateAsync != null)
				{
					logger("badge with sync and async delegates");
					return false;
				}

				return true;
			}
		}


		protected virtual void Awake()
		{
			if (_new != null)
			{
				_new.text = Lexicon.GetByTextTag("I_NEW");
			}

			_animationTime = UnityEngine.Random.Range(_animationTimeMin, _animationTimeMax);
			_canvasGroup = GetComponent<CanvasGroup>();
			_shouldAnimate = !GameMaster.Optimization.IsBatterySavingEnabled;
		}

		/// <summary>
		/// Passing null reuses the stored event set. A badge that is disabled and re-enabled
		/// therefore subscribes again to the same events and recomputes its state at once.
		/// </summary>
		private void OnEnable()
		{
			RegisterForEvents(null);
		}

		private void OnDisable()
		{
			// When no GameMaster instance or event hub exists, unregistering is skipped instead of
			// touching them.
			if(GameMaster.IsInstanceCreated() && GameMaster.Events != null)
				GameMaster.Events.RemoveDelegate(OnGameEvent);
		}

		/// <summary>
		/// Every delegate field is overwritten, so delegates absent from the config become null.
		/// The registration that follows also runs the first evaluation with them.
		/// </summary>
		private void Show(Config config)
		{
			_counterDelegate = config.CounterDelegate;
			_exclemationDelegate = config.ExclemationDelegate;
			_counterDelegateAsync = config.CounterDelegateAsync;
			_exclemationDelegateAsync = config.ExclemationDelegateAsync;
			_doneDelegate = config.DoneDelegate;
			_doneDelegateAsync = config.DoneDelegateAsync;
			_newTextDelegate = config.NewTextDelegate;
			_inactiveCounterDelegate = config.InactiveCounterDelegate;
			_inactiveCounterDelegateAsync = config.InactiveCounterDelegateAsync;
			_isHighlighted = config.NewTextHighlight;

			RegisterForEvents(config.Events);
		}

		protected void RegisterForEvents(HashSet<GameEventType> events)
		{
			if (events != null)
			{
				_registeredEvents = new HashSet<GameEventType>(events);
			}

			// The handler is removed before the per-event adds, so repeated calls start from a
			// cleared subscription rather than adding to it.
			GameMaster.Events.RemoveDelegate(OnGameEvent);
			foreach (var key in _registeredEvents)
			{
				GameMaster.Events.AddDelegate(key, OnGameEvent);
			}

			// Evaluates immediately instead of waiting for the first matching event.
			OnGameEvent(null);
		}

		/// <summary>
		/// The event argument is ignored: every call resets the results and restarts the chain at
		/// TryGetDone. With no delegate of any kind, the badge is simply hidden.
		/// </summary>
		protected virtual void OnGameEvent(GameEvent gameEvent)
		{
			_isExclamationActive = false;
			_isDoneActive = false;
			_isNewActive = false;
			_counterValue = 0;

			if (_counterDelegate == null && _exclemationDelegate == null &&
			    _counterDelegateAsync == null && _exclemationDelegateAsync == null &&
			    _doneDelegate == null && _doneDelegateAsync == null &&
			    _newTextDelegate == null && _inactiveCounterDelegate == null && _inactiveCounterDelegateAsync == null)
			{
				ActivateBadge(false);
				return;
			}

			TryGetDone();
		}

		protected virtual void Update()
		{
			if (!_active || !_isAnimated || !_shouldAnimate)
			{
				return;
			}

			// The timer wraps to zero once it reaches the loop length, so t in UpdateAnimation
			// stays within [0, 1).
			_currentTime += Time.deltaTime;
			if(_currentTime >= _animationTime)
			{
				_currentTime = 0.0f;
			}
			UpdateAnimation();
		}

		private void UpdateAnimation()
		{
			// For example, with a 4 s loop and 1 s elapsed, t is 0.25. Each curve maps t to a
			// blend factor between the serialized start and end values.
			var t = _currentTime / _animationTime;
			var rotationRate = _rotationAnimation.Evaluate(t);
			var scaleRate = _scaleAnimation.Evaluate(t);
			var newRotation = Vector3.Lerp(_startRotation, _endRotation, rotationRate);
			var newScale = Vector3.Lerp(_startScale, _endScale, scaleRate);

			transform.localEulerAngles = newRotation;
			transform.localScale = newScale;
		}

		/// <summary>
		/// Hides the badge through CanvasGroup alpha instead of deactivating it, so OnDisable does
		/// not run and the event subscription stays. Without a CanvasGroup, only the animation flag
		/// changes.
		/// </summary>
		public void ActivateBadge(bool active)
		{
			_active = active;
			if(_canvasGroup != null)
			{
				_canvasGroup.alpha = _active ? 1 : 0;
			}
		}

		private void SetupValues()
		{
			// For example, with done and exclamation false, inactive counter 0 and counter 3, the
			// badge shows with the count label "3" on the active background.
			var showBadge = _isDoneActive || _isExclamationActive || _inactiveCounterValue > 0 || _counterValue > 0 || _isNewActive;
			ActivateBadge(showBadge);
			if (!showBadge)
			{
				return;
			}

			if (_new != null)
			{
				// The "new" label appears only when no done, exclamation or counter result
				// outranks it.
				_new.gameObject.ChangeActive(!_isDoneActive && !_isExclamationActive && _counterValue <= 0 && _isNewActive);
				if (_new.gameObject.activeSelf)
				{
					_new.color = _isHighlighted ? _highlightedColor : _normalColor;
				}
			}

			if (_count != null && _count.gameObject != null)
			{
				_count.gameObject.ChangeActive(!_isDoneActive && !_isExclamationActive && (_counterValue > 0 || _inactiveCounterValue > 0));
				// When both counters are positive, the inactive counter's value is the one
				// displayed.
				if (_count.gameObject.activeSelf && _inactiveCounterValue > 0)
				{
					_count.text = _inactiveCounterValue.ToString();
				}
				else if (_count.gameObject.activeSelf && _counterValue > 0)
				{
					_count.text = _counterValue.ToString();
				}
			}

			if (_exclemationMark != null && _exclemationMark.gameObject != null)
			{
				_exclemationMark.gameObject.ChangeActive(!_isDoneActive && _isExclamationActive);
			}

			if (_doneIcon != null && _doneIcon.gameObject != null)
			{
				_doneIcon.gameObject.ChangeActive(_isDoneActive);
			}

			if (_background != null)
			{
				// The background is hidden while the "new" label is visible. The inactive sprite
				// is used only when a positive inactive counter is the reason the badge shows.
				_background.gameObject.ChangeActive(_new == null || !_new.gameObject.activeSelf);
				if (!_isDoneActive && !_isExclamationActive && _inactiveCounterValue > 0)
				{
					_background.sprite = _inactiveBadgeBackground;
				}
				else
				{
					_background.sprite = _activeBadgeBackground;
				}
			}
		}

		/// <summary>
		/// Every TryGet stage has the same shape. With neither delegate, it falls through to the
		/// next stage. A true or positive result calls SetupValues and ends the chain; otherwise
		/// the next stage runs. The async branch does the same inside its callback, so the visuals
		/// keep their previous look until the callback arrives.
		/// </summary>
		private void TryGetDone()
		{
			if (_doneDelegate == null && _doneDelegateAsync == null)
			{
				TryGetExclamationMark();
			}
			else
			{
				if (_doneDelegate != null)
				{
					_isDoneActive = _doneDelegate();
					if (_isDoneActive)
					{
						SetupValues();
					}
					else
					{
						TryGetExclamationMark();
					}
				}

				if(_doneDelegateAsync != null)
				{
					_doneDelegateAsync((value) =>
					{
						_isDoneActive = value;
						if (_isDoneActive)
						{
							SetupValues();
						}
						else
						{
							TryGetExclamationMark();
						}
					});
				}
			}
		}

		private void TryGetExclamationMark()
		{
			if (_exclemationDelegate == null && _exclemationDelegateAsync == null)
			{
				TryGetInactiveCounter();
			}
			else
			{
				if (_exclemationDelegate != null)
				{
					_isExclamationActive = _exclemationDelegate();
					if (_isExclamationActive)
					{
						SetupValues();
					}
					else
					{
						TryGetInactiveCounter();
					}
				}

				if(_exclemationDelegateAsync != null)
				{
					_exclemationDelegateAsync((value) =>
					{
						_isExclamationActive = value;
						if (_isExclamationActive)
						{
							SetupValues();
						} 
						else
						{
							TryGetInactiveCounter();
						}
					});
				}
			}
		}

		/// <summary>
		/// A positive inactive counter outranks the normal counter and selects the inactive
		/// background sprite.
		/// </summary>
		private void TryGetInactiveCounter()
		{
			if(_inactiveCounterDelegate == null && _inactiveCounterDelegateAsync == null)
			{
				TryGetCounter();
			}
			else
			{
				if (_inactiveCounterDelegate != null)
				{
					_inactiveCounterValue = _inactiveCounterDelegate();
					if (_inactiveCounterValue > 0)
					{
						SetupValues();
					}
					else
					{
						TryGetCounter();
					}
				}

				if(_inactiveCounterDelegateAsync != null)
				{
					_inactiveCounterDelegateAsync((value) =>
					{
						_inactiveCounterValue = value;
						if (_inactiveCounterValue > 0)
						{
							SetupValues();
						}
						else
						{
							TryGetCounter();
						}
					});
				}
			}
		}

		private void TryGetCounter()
		{
			if (_counterDelegate == null && _counterDelegateAsync == null)
			{
				TryGetNewText();
			}
			else
			{
				if (_counterDelegate != null)
				{
					_counterValue = _counterDelegate();
					if (_counterValue > 0)
					{
						SetupValues();
					}
					else 
					{
						TryGetNewText();
					}
				}

				if(_counterDelegateAsync != null)
				{
					_counterDelegateAsync((value) =>
					{
						_counterValue = value;
						if (_counterValue > 0)
						{
							SetupValues();
						}
						else 
						{
							TryGetNewText();
						}
					});
				}
			}
		}

		/// <summary>
		/// The chain always ends here in SetupValues, so an evaluation that reaches this stage
		/// updates the visuals even when no stage reported anything.
		/// </summary>
		private void TryGetNewText()
		{
			if (_newTextDelegate == null)
			{
				SetupValues();
			}
			else
			{
				_isNewActive = _newTextDelegate();
				SetupValues();
			}
		}

		/// <summary>
		/// Returns null when the config is null or fails Check, or when instantiation fails. The
		/// template defaults to the prefab from ResourceLoader.LoadQLBadgeNew and must carry a
		/// QLBadge component.
		/// </summary>
		public static QLBadge CreateBadge(Config config, GameObject template = null)
		{
			if (config == null || !config.Check())
			{
				return null;
			}

			template = template ?? ResourceLoader.LoadQLBadgeNew();
			// Passing false keeps the prefab's local transform values relative to the parent
			// instead of preserving its world position.
			var go = Instantiate<GameObject>(template, config.Parent, false);
			if (go == null)
			{
				return null;
			}

			// The layer is copied from the parent, and scale and position are reset, so the badge
			// sits at the parent's origin whichever kind of transform the prefab uses.
			ResourceLoader.SetLayer(go.transform, config.Parent.gameObject.layer);
			go.transform.localScale = Vector3.one;
			if (go.transform is RectTransform)
			{
				var rectTransform = (RectTransform)go.transform;
				rectTransform.anchoredPosition = Vector2.zero;
			}
			else
			{
				go.transform.localPosition = Vector3.zero;
			}

			var badge = go.GetComponent<QLBadge>();
			badge.Show(config);
			// The animation is switched on only for badges built through this factory.
			badge._isAnimated = true;

			return badge;
		}

		/// <summary>
		/// The created badge is discarded, so the caller cannot call Refresh or
		/// OverrideDoneDelegate on it.
		/// </summary>
		public static void CreateChatBadge(Config config)
		{
			CreateBadge(config, ResourceLoader.LoadQLBadgeChat());
		}

		/// <summary>
		/// Replaces only the sync done delegate and re-evaluates immediately; the other delegates
		/// are kept.
		/// </summary>
		public void OverrideDoneDelegate(QLBadgeDone doneDelegate)
		{
			_doneDelegate = doneDelegate;
			OnGameEvent(null);
		}

		/// <summary>
		/// Re-evaluates on demand, for state changes that none of the registered events report.
		/// </summary>
		public void Refresh()
		{
			OnGameEvent(null);
		}
	}
}
