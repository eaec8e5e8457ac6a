/*
 * Shows one milestone reward as an item icon that grows and rises when selected, with a pulsing
 * badge while it can be claimed. Setup stores the reward template and its claim state. SetIcon
 * then draws the icon, creating the icon object once and the GearItem once per Setup. Clicking the
 * icon raises OnRewardSelected. OnSelected and OnDeselected toggle the extra selected objects and
 * redraw the icon, and Claim marks the reward claimed and hides its frame.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLEventQuestRewardBehaviour : MonoBehaviour
    {
        public float PosX { get; set; }

        public int MilestonesTarget { get; set; }

        [SerializeField]
        RectTransform _iconParent;
        [SerializeField]
        GameObject[] _itemToShowWhenSelected;
        [SerializeField]
        GameObject _readyToCollectParticles;
        [SerializeField]
        GameObject _canBeCollectedFrame;
        [SerializeField]
        GameObject _canBeCollectedBadge;
        [SerializeField]
        AnimationCurve _scaleAnimation;
        [SerializeField]
        float _selectedHeight = -11.54f;
        [SerializeField]
        float _deselectedHeight = -9.1f;
        /// <summary>
        /// Created on the first SetIcon call and reused afterwards.
        /// </summary>
        private QLItemIcon _icon;
        [SerializeField]
        private Vector3 _startScale = Vector3.one;
        [SerializeField]
        private Vector3 _endScale = Vector3.one * 1.3f;

        private uint _templateId;
        private bool _isClaimed;
        private bool _canBeClaimed;

        private GearItem _createdItem;
        /// <summary>
        /// Length in seconds of one badge pulse cycle.
        /// </summary>
        private float _animationTime = 4f;
        private float _currentAnimationTime;

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event System.EventHandler OnRewardSelected = delegate { };


        private void Start()
        {
            // Draws the deselected icon on start, which also creates the icon.
            OnDeselected();
        }

        protected void Update()
        {
            // Animates only while the claimable frame is active.
            if (_canBeCollectedFrame == null || _canBeCollectedBadge == null || !_canBeCollectedFrame.activeSelf)
            {
                return;
            }

            // Time wraps at 4 seconds. At 1 second, procent is 0.25 and the curve maps it to a
            // blend factor; a factor of 0.5 gives a badge scale of 1.15 between the defaults 1 and
            // 1.3.
            _currentAnimationTime += Time.deltaTime;

            if (_currentAnimationTime >= _animationTime)
            {
                _currentAnimationTime = 0;
            }

            float procent = _currentAnimationTime / _animationTime;
            
            float scaleMul = _scaleAnimation.Evaluate(procent);

            Vector3 scale = Vector3.Lerp(_startScale, _endScale, scaleMul);

            _canBeCollectedBadge.transform.localScale = scale;
        }

        /// <summary>
        /// animationTimeOffset sets the starting point in the pulse cycle, so several rewards can
        /// pulse out of step. Clearing _createdItem makes SetIcon create the item for the new
        /// template.
        /// </summary>
        public void Setup(uint templateId, bool isClaimed, bool canBeClaimed, float animationTimeOffset)
        {
            _currentAnimationTime = animationTimeOffset;

            _createdItem = null;
            _isClaimed = isClaimed;
            _templateId = templateId;

            if (_readyToCollectParticles != null)
            {
                _readyToCollectParticles.SetActive(canBeClaimed);
            }

            _canBeClaimed = canBeClaimed;
            
            if (_canBeCollectedFrame != null)
            {
                _canBeCollectedFrame.ChangeActive(canBeClaimed);
            }

            SetIcon();
        }

        /// <summary>
        /// Needs the icon created by an earlier SetIcon call. The icon's selected flag shows the
        /// claimed state, not the current selection.
        /// </summary>
        public void Claim()
        {
            _canBeClaimed = false;
            
            _icon.IsSelected = _isClaimed = true;
            if (_canBeCollectedFrame != null)
            {
                _canBeCollectedFrame.ChangeActive(_canBeClaimed);
            }
        }

        public void OnClicked()
        {
            // Listeners tell which reward was clicked from the sender.
            OnRewardSelected(this, System.EventArgs.Empty);
        }

        public void OnSelected()
        {
            for (int i = 0; i < _itemToShowWhenSelected.Length; i++)
            {
                _itemToShowWhenSelected[i].SetActive(true);
            }

            SetIcon(true);
        }

        public void OnDeselected()
        {
            for (int i = 0; i < _itemToShowWhenSelected.Length; i++)
            {
                _itemToShowWhenSelected[i].SetActive(false);
            }

            SetIcon(false);
        }

        /// <summary>
        /// The frame shows only for a claimable, unselected reward. A selected icon uses
        /// _selectedHeight and size 38; a deselected one uses _deselectedHeight and size 30.
        /// Clicking the icon calls OnClicked.
        /// </summary>
        private void SetIcon(bool isSelected = false)
        {
            if (_canBeCollectedFrame != null)
            {
                _canBeCollectedFrame.ChangeActive(!isSelected && _canBeClaimed);
            }

            if (_icon == null)
            {
                _icon = ResourceLoader.CreateIcon(_iconParent);
            }

            if (_createdItem == null)
            {
                _createdItem = GearItem.CreateItem(_templateId, 1);
            }

            _iconParent.anchoredPosition = new Vector2(_iconParent.anchoredPosition.x,
                isSelected ? _selectedHeight : _deselectedHeight);

            _icon.Set(new QLItemIcon.Config()
            {
                Item = _createdItem,
                IconSize = isSelected ? 38 : 30,
                IconType = IconType.Icon,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance |
                                   QLItemIcon.RemovableElement.Amount |
                                   QLItemIcon.RemovableElement.Frame |
                                   QLItemIcon.RemovableElement.Level |
                                   QLItemIcon.RemovableElement.New |
                                   QLItemIcon.RemovableElement.Stats,
                ColliderEnabled = true,
                OnItemSelected = id => { OnClicked(); }
            });

            // The icon's selection mirrors _isClaimed, whatever isSelected is.
            _icon.IsSelected = _isClaimed;
        }
    }
}
