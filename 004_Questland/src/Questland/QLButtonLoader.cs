/*
 * Spawns a QLButton prefab as the first child of this object and forwards settings to it, filling
 * it first from the serialized defaults. Every public setter follows one pattern. Before the first
 * spawn it queues a replay of itself on _onButtonSpawned, and after the spawn it forwards to the
 * spawned button, or drops the call if the button is gone. SpawnButton applies content type,
 * blink, hold time, default content and color, then runs the queue, so queued calls override those
 * defaults. OnEnable then reapplies the serialized delegates, sound and sprite each time the
 * object is enabled.
 */
using System;
using static Questland.Translation;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLButtonLoader : MonoBehaviour
	{
		[SerializeField] private string _defaultAudio = "button_tap";

		[Header("Required Fields")]
		[SerializeField] private QLButtonColor _color;
		[SerializeField] private QLButtonContentType _contentType;
		
		[Header("Optional Fields")]
		[SerializeField] private QLTextIconType _defaultIcon;
		[SerializeField] private string _defaultTitleLexiconTag;
		[Tooltip("DO NOT USE IT! It will not be translated")]
		[SerializeField] private string _unlocalizedDefaultTitle;
		[SerializeField] private int _defaultPrice;
		/// <summary>
		/// Copied to the button only once, in SpawnButton; later changes to this field don't reach
		/// an already spawned button.
		/// </summary>
		[SerializeField] private float _holdToPerformActionSec = MIN_HOLD_TIME;
		[SerializeField] private bool _blinkActive;
		[SerializeField] private Sprite _customSpriteIcon;
		[SerializeField] private Mask _mask;
		[SerializeField] private uint _defaultTemplateID;
		[SerializeField] private int _defaultTemplateIconSize;
		[SerializeField] private Button.ButtonClickedEvent _onClick;
		[SerializeField] private Button.ButtonClickedEvent _onClickDisabled;
		[SerializeField] private Button.ButtonClickedEvent _onHold;
		[SerializeField] private Button.ButtonClickedEvent _onReleased;
		
		private const float MIN_HOLD_TIME = .5f;

		private QLButton _spawnedButton;
		/// <summary>
		/// Deferred calls are collected here while _isButtonLoaded is false and invoked at the end
		/// of SpawnButton. Calls made after loading are not added.
		/// </summary>
		private Action _onButtonSpawned;
		private RectTransform _myRectTransform;
		/// <summary>
		/// Set at the end of a spawn. With a null _spawnedButton it means the button was spawned
		/// and later destroyed, since Unity objects compare equal to null after destruction;
		/// setters then do nothing instead of queueing.
		/// </summary>
		private bool _isButtonLoaded;

		public bool IsBlinkActive
		{
			// Before the spawn this reports the serialized value, so a value queued through the
			// setter only shows here once the button exists.
			get => (_spawnedButton != null)? _spawnedButton.BlinkActive : _blinkActive;
			set
			{
				if (_spawnedButton == null && _isButtonLoaded == false)
				{
					bool tmp = value;
					_onButtonSpawned += () => { IsBlinkActive = tmp; };
					return;
				}
				
				if (_spawnedButton == null) return;
				_spawnedButton.BlinkActive = value;
				// Reads the value back from the button so the serialized field matches what the
				// button holds.
				_blinkActive = _spawnedButton.BlinkActive;
			}
		}

		public bool IsEnabled
		{
			get => (_spawnedButton != null) && _spawnedButton.IsEnabled;
			set
			{
				if (_spawnedButton == null && _isButtonLoaded == false)
				{
					bool tmp = value;
					_onButtonSpawned += () => { IsEnabled = tmp; };
					return;
				}
				
				if (_spawnedButton == null) return;
				_spawnedButton.IsEnabled = value;
			}
		}

		public bool IsMaskEnabled
		{
			// Reads the serialized _mask directly, while the setter goes to the spawned button, so
			// the two can differ.
			get => _mask.enabled;
			set
			{
				if (_spawnedButton == null && _isButtonLoaded == false)
				{
					bool tmp = value;
					_onButtonSpawned += () => { IsMaskEnabled = tmp; };
					return;
				}
				
				if (_spawnedButton == null) return;
				_spawnedButton.IsMaskEnabled = value;
			}
		}

		private void Awake()
		{
			_myRectTransform = GetComponent<RectTransform>();
			if(_myRectTransform == null)
				Log.Message(MessageType.Warning, "My rect transform for button is null");
		}

		private void OnEnable()
		{
			// Order matters. Spawning first runs the queued calls, then the serialized delegates,
			// sound and sprite are applied. This replaces any sound or sprite set from code
			// earlier, because UpdateSound and UpdateCustomSpriteIcon don't store their arguments.
			SpawnButton();
			SetDelegates(_onClick, _onClickDisabled, _onHold, _onReleased);
			UpdateSound(_defaultAudio);
			UpdateCustomSpriteIcon(_customSpriteIcon);
		}

		public void UpdateCustomSpriteIcon(Sprite sprite)
		{
			if (_spawnedButton == null && _isButtonLoaded == false)
			{
				_onButtonSpawned += () => { UpdateCustomSpriteIcon(sprite); };
				return;
			}
			
			if (_spawnedButton == null) return;
			_spawnedButton.SetCustomSpriteIcon(sprite);
		}
		
		public void UpdateCustomSpriteIconSize(float width, float height, bool preserveAspect)
		{
			if (_spawnedButton == null && _isButtonLoaded == false)
			{
				_onButtonSpawned += () => { UpdateCustomSpriteIconSize(width, height, preserveAspect); };
				return;
			}
			
			if (_spawnedButton == null) return;
			_spawnedButton.SetCustomSpriteSize(width, height, preserveAspect);
		}

		public void UpdateSound(string audioName)
		{
			if (_spawnedButton == null && _isButtonLoaded == false)
			{
				_onButtonSpawned += () => { UpdateSound(audioName); };
				return;
			}
			
			if (_spawnedButton == null) return;
			_spawnedButton.SetSound(audioName);
		}
		
		private void SetupDefaultContent()
		{
			string title = null;
			int? price = default;

			// A price of zero or less is passed on as null rather than 0.
			if (_defaultPrice > 0)
				price = _defaultPrice;
			

			// The lexicon tag wins over the raw title; with neither set the title stays null.
			if (!string.IsNullOrEmpty(_defaultTitleLexiconTag))
				title = Lexicon.GetByTextTag(_defaultTitleLexiconTag);
			else if (!string.IsNullOrEmpty(_unlocalizedDefaultTitle))
				title = _unlocalizedDefaultTitle;
			
			UpdateContent(
				title: title, 
				price: price,
				iconType: _defaultIcon,
				templateID: _defaultTemplateID,
				templateSize: _defaultTemplateIconSize);
		}

		private void SpawnButton()
		{
			// Later OnEnable calls reuse the existing button instead of instantiating another one.
			if (_spawnedButton != null) return;
			_spawnedButton = GetCorrectButton();
			// Index 0 puts it before the loader's other children, which Unity UI draws first, so
			// it sits underneath them.
			_spawnedButton.transform.SetSiblingIndex(0);
			_spawnedButton.SetContentType(_contentType);
			_spawnedButton.BlinkActive = _blinkActive;
			_spawnedButton.HoldToPerformActionSec = _holdToPerformActionSec;
			_isButtonLoaded = true;
			// Defaults are sent before the queue runs, so an UpdateContent or SetColor queued
			// before the spawn wins over them.
			SetupDefaultContent();
			SetInitialColor();
			_onButtonSpawned?.Invoke();
		}

		public void SetContentType(QLButtonContentType type)
		{
			if (_spawnedButton == null && _isButtonLoaded == false)
			{
				var tmpValue = type;
				
				_onButtonSpawned += () => { SetContentType(tmpValue); };
				return;
			}
			
			if (_spawnedButton == null) return;
			_spawnedButton.SetContentType(type);
		}
		
		private void SetInitialColor()
		{
			// An Unknown color is only logged, and no color is set on the button.
			if (_color == QLButtonColor.Unknown)
			{
				Log.Message(MessageType.Error, "Initial color cannot be unkown");
				return;
			}
			
			SetColor(_color);
		}

		public void SetColor(QLButtonColor color)
		{
			if (_spawnedButton == null && _isButtonLoaded == false)
			{
				var tmpValue = color;
				
				_onButtonSpawned += () => { SetColor(tmpValue); };
				return;
			}

			if (_spawnedButton == null) return;
			_spawnedButton.SetColor(color);
		}
		
		
		public void SetDelegates(Button.ButtonClickedEvent onClick, Button.ButtonClickedEvent onClickDisabled = null, Button.ButtonClickedEvent onHold = null, Button.ButtonClickedEvent onReleased = null)
		{
			// The fields are updated even before the spawn, so the next OnEnable reapplies these
			// delegates instead of the serialized ones.
			_onClick = onClick;
			_onClickDisabled = onClickDisabled;
			_onHold = onHold;
			_onReleased = onReleased;
			
			if (_spawnedButton == null && _isButtonLoaded == false)
			{
				_onButtonSpawned += () => { SetDelegates(onClick, onClickDisabled, onHold, onReleased); };
				return;
			}
			
			if (_spawnedButton == null) return;
			_spawnedButton.SetDelegates(onClick, onClickDisabled, onHold, onReleased);
		}

		private QLButton GetCorrectButton()
		{
			GameObject spawnedQuestlandButtonPrefab = ResourceLoader.LoadQLButton();
			if (spawnedQuestlandButtonPrefab == null) return null;
			GameObject buttonInstance = InstantiateInside(spawnedQuestlandButtonPrefab);
			if (buttonInstance == null) return null;
			QLButton button = buttonInstance.GetComponent<QLButton>();
			if (button == null) Log.Message(MessageType.Warning, "spawned button doesn't have correct QLButton Behaviour");
			
			return button;
		}

		private GameObject InstantiateInside(GameObject prefab)
		{
			// worldPositionStays false keeps the prefab's local layout values relative to this
			// RectTransform instead of preserving its world position.
			var instance = Instantiate(prefab, _myRectTransform, false);
			if (instance == null) return null;
			return instance;
		}

		public void UpdateContent(string title = null, int? price = null , QLTextIconType iconType = QLTextIconType.Unknown, int? price2 = null, QLTextIconType iconType2 = QLTextIconType.Unknown, uint templateID = 0, int templateSize = 0)
		{ 
			if (_spawnedButton == null && _isButtonLoaded == false)
			{
				_onButtonSpawned += () => { UpdateContent(title, price, iconType,price2, iconType2,  templateID, templateSize); };
				
				return;
			}

			if (_spawnedButton == null)
			{
				Log.Message(MessageType.Info, "Button is null but it's not loading  no more");
				return;
			}
			
			// A templateSize of 0 or less falls back to the serialized default. For example,
			// templateSize 0 with _defaultTemplateIconSize 48 sends 48, while 32 sends 32.
			_spawnedButton.SetData(title, price, iconType, price2, iconType2, templateID, templateSize > 0 ? templateSize : _defaultTemplateIconSize);
		}

		public void SetSubscriptionIcon(bool enable)
		{	
			if (_spawnedButton == null && _isButtonLoaded == false)
			{
				_onButtonSpawned += () => { SetSubscriptionIcon(enable); };
				return;
			}
			
			if (_spawnedButton == null) return;
			_spawnedButton.SetSubscriptionIcon(enable);
		}
	}
}
