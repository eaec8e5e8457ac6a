/*
 * Displays one milestone reward of a quests group. It shows either an item icon created from the
 * reward's template, or a separately loaded sprite when a custom graphics id is given. Setup
 * stores the claim state and callbacks, then draws the icon; OnSelected and OnDeselected redraw it
 * at its selected or normal size and position. While the reward can be claimed, Update pulses the
 * badge's scale along _scaleAnimation. Clicks on the icon reach OnRewardSelected, and Claim runs
 * the callback passed to Setup.
 */
using System;
using Tornelia.Stone.Resources;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone.Extensions;
using TMPro;

namespace Questland {
	public class QLQuestsGroupRewardBehaviour : ExtendedMonoBehaviour {
		[SerializeField] private RectTransform _iconParent = null;
		[SerializeField] private GameObject[] _itemToShowWhenSelected = null;
		[SerializeField] private GameObject _readyToCollectParticles = null;
		[SerializeField] private GameObject _canBeCollectedFrame = null;
		[SerializeField] private GameObject _canBeCollectedBadge = null;
		[SerializeField] private AnimationCurve _scaleAnimation = null;
		[SerializeField] private Transform _rewardsPopupParent = null;
		[SerializeField] private Image _rewardImage = null;
		[SerializeField] private GameObject _selectedOverlay;
		[SerializeField] private GameObject _claimedOverlay;
		[SerializeField] private Image _selectedRewardMarkerImage = null;
		
		[SerializeField, Space, Header("Tutorial")] 
		private TutorialElementBehaviour _tutorialElement = null;
		
		/// <summary>
		/// Y position of the icon parent when the reward is selected and when it is not.
		/// </summary>
		[SerializeField] private float _selectedHeight = -11.54f;
		[SerializeField] private float _deselectedHeight = -9.1f;
		/// <summary>
		/// Scale range of the badge, blended by the curve value every frame.
		/// </summary>
		[SerializeField] private Vector3 _startScale = Vector3.one;
		[SerializeField] private Vector3 _endScale = Vector3.one * 1.3f;

		private QLItemIcon _icon;
		private QuestsGroupMilestoneTier.Item _rewardItem;
		private bool _isClaimed;
		private bool _canBeClaimed;
		private GearItem _createdItem;
		private int _customGraphicsId;
		private float _currentAnimationTime;
		/// <summary>
		/// Length in seconds of one badge pulse cycle.
		/// </summary>
		private float _animationTime = 4f;
		private Action _claimCallback;

		public float PosX { get; set; }
		public long MilestonesTarget { get; set; }
		public Transform RewardsPopupParent { get { return _rewardsPopupParent; } }
		public QuestsGroupMilestoneTier MilestoneTier { get; set; }
		public Action OnRewardSelected { get; set; }

		/// <summary>
		/// Starts with the selection-only objects hidden and the normal icon drawn.
		/// </summary>
		protected override void CustomAwake() {
			OnDeselected();
		}

		/// <summary>
		/// Pulses only while the collect frame is active. Time wraps every 4 seconds, and the curve
		/// is sampled at the fraction of the cycle reached: 1 second in gives Evaluate(0.25), whose
		/// result sets the scale between _startScale and _endScale.
		/// </summary>
		protected void Update() {
			if (_canBeCollectedFrame == null || _canBeCollectedBadge == null || !_canBeCollectedFrame.activeSelf) {
				return;
			}
			_currentAnimationTime += Time.deltaTime;
            if (_currentAnimationTime >= _animationTime) {
                _currentAnimationTime = 0;
            }
			float value = _currentAnimationTime / _animationTime;
			float curveValue = _scaleAnimation.Evaluate(value);
			Vector3 scale = Vector3.Lerp(_startScale, _endScale, curveValue);
			_canBeCollectedBadge.transform.localScale = scale;
		}
		
		public void Setup(QuestsGroupMilestoneTier.Item rewardItem, bool isClaimed, bool canBeClaimed, float animationTimeOffset, Sprite selectedSprite, Action claimCallback = null, int customRewardIcon = 0) {
			_claimCallback = claimCallback;
			// The offset starts the pulse partway into its cycle, so rewards given different
			// offsets pulse out of step.
			_currentAnimationTime = animationTimeOffset;

			// Cleared so SetupItemIcon creates an item for the new reward instead of keeping the
			// previous one.
			_createdItem = null;
			
			_isClaimed = isClaimed;
			_rewardItem = rewardItem;
			_customGraphicsId = customRewardIcon;

			if (_readyToCollectParticles != null) {
				_readyToCollectParticles.SetActive(canBeClaimed);
			}
			
			this._canBeClaimed = canBeClaimed;
			if (_canBeCollectedFrame != null) {
				_canBeCollectedFrame.ChangeActive(_canBeClaimed);
			}
			SetIcon();
			
			_selectedRewardMarkerImage.sprite = selectedSprite;
		}

		public void SetupTutorialElement(int questsGroupID, int rewardIndex) {
			if(_tutorialElement != null){
				// Packs the group id and the reward index into one number: group 12 with index 3
				// gives 120003. A group id of 0 or less gives 0.
				_tutorialElement.UserData = questsGroupID > 0 ? questsGroupID * 10000 + rewardIndex : 0;
			}
		}

		/// <summary>
		/// Switches to the claimed look without a full redraw: the icon's selected flag shows the
		/// claimed state, and the collect frame is turned off, which also stops the pulse in
		/// Update.
		/// </summary>
		public void MarkAsClaimed() {
			_canBeClaimed = false;
			_icon.IsSelected = _isClaimed = true;
			if (_canBeCollectedFrame != null) {
				_canBeCollectedFrame.ChangeActive(_canBeClaimed);
			}
		}

		public void Claim() {
			if (_claimCallback != null) {
				_claimCallback();
			}
		}

		public void OnClicked() {
			if (OnRewardSelected != null) {
				OnRewardSelected();
			}
		}

		public void OnSelected() {
			for (int i = 0; i < _itemToShowWhenSelected.Length; i++) {
				_itemToShowWhenSelected[i].SetActive(true);
			}
			SetIcon(true);
		}

		public void OnDeselected() {
			for (int i = 0; i < _itemToShowWhenSelected.Length; i++) {
				_itemToShowWhenSelected[i].SetActive(false);
			}
			SetIcon();
		}
		
		/// <summary>
		/// A positive custom graphics id shows _rewardImage and hides the item icon; otherwise the
		/// reverse. The collect frame is matched to the claim state on every redraw.
		/// </summary>
		private void SetIcon(bool isSelected = false) {
			if (_canBeCollectedFrame != null) {
				_canBeCollectedFrame.ChangeActive(_canBeClaimed);
			}
			if (_customGraphicsId > 0) {
				SetupCustomIcon(isSelected);
				_rewardImage.gameObject.SetActive(true);
				_iconParent.gameObject.SetActive(false);
			} else {
				SetupItemIcon(isSelected);
				_rewardImage.gameObject.SetActive(false);
				_iconParent.gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// Claimed rewards get a fixed tint; other rewards get white, which leaves them untinted.
		/// </summary>
		private Color GetItemColor(bool isClaimed) {
			return isClaimed ? new Color(0.34f, 0.8f, 0.93f) : Color.white;
		}
		
		private void SetupItemIcon(bool isSelected) {
			if (_icon == null) {
				_icon = ResourceLoader.CreateIcon(_iconParent);
			}

			// The item is created once per Setup and reused when the selection changes.
			if (_createdItem == null && _rewardItem != null) {
				_createdItem = GearItem.CreateItem(_rewardItem.TemplateId, _rewardItem.Amount);
			}
			
			_iconParent.anchoredPosition = new Vector2(_iconParent.anchoredPosition.x, isSelected ? _selectedHeight : _deselectedHeight);
			
			// A selected icon is drawn at size 45 instead of 50 and moved to _selectedHeight;
			// clicking the icon goes through OnClicked to OnRewardSelected.
			_icon.Set(new QLItemIcon.Config {
				Item = _createdItem,
				IconSize = isSelected ? 45 : 50,
				IconType = IconType.Icon,
				ElementsToRemove = QLItemIcon.RemovableElement.Enahance
				| QLItemIcon.RemovableElement.Frame
				| QLItemIcon.RemovableElement.Level
				| QLItemIcon.RemovableElement.New
				| QLItemIcon.RemovableElement.Stats,
				ColliderEnabled = true,
				OnItemSelected = id => OnClicked(),
				OverrideIconColor = GetItemColor(_isClaimed)
			});
			_icon.IsSelected = _isClaimed;
			_selectedOverlay.SetActive(false);
			_claimedOverlay.SetActive(false);
		}

		/// <summary>
		/// The custom image grows to 1.2 times its size when selected and shows the claimed overlay
		/// when claimed. Its sprite arrives asynchronously and is applied only if this object still
		/// exists.
		/// </summary>
		private void SetupCustomIcon(bool isSelected) {
			_rewardImage.color = GetItemColor(_isClaimed);

			_rewardImage.gameObject.transform.localScale = Vector3.one * (isSelected ? 1.2f : 1.0f);
			_selectedOverlay.SetActive(isSelected);

			_claimedOverlay.SetActive(_isClaimed);
			
			if (_customGraphicsId > 0) {
				ResourceLoader.LoadSpriteWithCache(_customGraphicsId, (sprite) => {
					if (this != null) {
						_rewardImage.sprite = sprite;
					}
				});
			}
		}
	}
}
