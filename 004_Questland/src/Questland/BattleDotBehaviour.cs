/*
 * Shows one battle dot as a set of crystal images, moves it, and shows its merge preview.
 * Inspector data holds several crystal sets, and the player's dot-icon setting picks one the first
 * time any crystal is needed, which also hides the other sets. Setup or SetupPreview then turns on
 * the single crystal that matches the pet slot and puts it in its idle state. While the dot is
 * being dragged, ShowMerge and HideMerge move the crystal container around. AnimateToPosition
 * tweens the main rect, and both it and OnDisable cancel tweens that this component started.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class BattleDotBehaviour : MonoBehaviour
    {
        #region Inspector

        /// <summary>
        /// Gets the same config in Setup, so drag callbacks and dot data come from one ShowConfig.
        /// </summary>
        [SerializeField] private BattleDotDragBehaviour _drag;
        [SerializeField] private RectTransform _crystalsParent;

        /// <summary>
        /// Crystal sets to choose from; the dot-icon setting indexes into this array.
        /// </summary>
        [SerializeField] private DotOptions[] _options;

        /// <summary>
        /// Only AnimateToPosition moves this rect, while CurrentPosition reads the component's own
        /// RectTransform.
        /// </summary>
        [SerializeField] private RectTransform _mainRect;

        #endregion

        #region Properties

        public Vector2 CurrentPosition
        {
            // Returns zero before Awake has cached the RectTransform.
            get { return _rect != null ? _rect.anchoredPosition : Vector2.zero; }
        }

        #endregion

        #region Life cycle

        private void Awake()
        {
            _rect = GetComponent<RectTransform>();
        }

        #endregion

        #region Logic

        [Serializable]
        public class DotOptions
        {
            public DotCrystal[] Crystals;
        }
        
        public const string BUNDLE_NAME = "maindottemplate";

        private ShowConfig _config;

        private RectTransform _rect;
        private DotCrystal _currentCrystal;

        /// <summary>
        /// A value of -1 means no set has been chosen yet; after the first GetCrystals call it
        /// holds the cached index for the rest of this component's life.
        /// </summary>
        private int _crystalsIndex = -1;

        private DotCrystal[] GetCrystals()
        {
            if (_crystalsIndex >= 0)
            {
                return _options[_crystalsIndex].Crystals;
            }
            
            // The setting is read only once, so a later change to it does not affect a dot that
            // already exists.
            _crystalsIndex = (int) GameplaySettings.DotIcons.Get();
            // An index past the end, for example 3 with two sets, falls back to set 0.
            if (_crystalsIndex >= _options.Length)
            {
                GLog.Warning("dot icons wrongly selected, showing default ones");
                _crystalsIndex = 0;
            }

            // Activates only the crystals of the chosen set and deactivates every crystal of the
            // others, so only one set can ever show.
            for (int i = 0; i < _options.Length; i++)
            {
                DotCrystal[] ds = _options[i].Crystals;
                for (int j = 0; j < ds.Length; j++)
                    ds[j].gameObject.ChangeActive(i == _crystalsIndex);
            }

            return _options[_crystalsIndex].Crystals;
        }
        
        private void OnDisable()
        {
            TweensManager.RemoveAllAnimationsByCreator(this);
        }

        public void Setup(ShowConfig config)
        {
            _config = config;
            _drag.Setup(config);
            
            // The pet slot of the dot decides which crystal is shown.
            SetupCrystalColors(_config.Dot.Type);
        }

        /// <summary>
        /// Used when there is no battle config; it turns moves on before the colours are set.
        /// </summary>
        public void SetupPreview(GearItem.EquipSlot type)
        {
            EnableMoves(true);
            SetupCrystalColors(type);
        }

        public void EnableMoves(bool enable)
        {
            var crystals = GetCrystals();
            for (int i = 0; i < crystals.Length; i++)
                crystals[i].EnableMoves(enable);
        }

        public class ShowConfig
        {
            public BattleDots.Dot Dot;

            public Func<bool> StartDragging;
            public Action EndDragging;
            public Action<BattleDots.Dot, BattleDots.Direction> EndDrag;

            public Action<BattleDots.Dot, BattleDots.Direction> Availability;

            public RectTransform ValidRect;
        }

        /// <summary>
        /// Crystal index 0, 1 and 2 map to PetOne, PetTwo and PetThree. Every other crystal is
        /// deactivated, and the last active one becomes _currentCrystal.
        /// </summary>
        private void SetupCrystalColors(GearItem.EquipSlot type)
        {
            var crystals = GetCrystals();
            for (int i = 0; i < crystals.Length; i++)
            {
                var crystal = crystals[i].gameObject;
                crystal.ChangeActive(
                    i == 0 && type == GearItem.EquipSlot.PetOne || 
                    i == 1 && type == GearItem.EquipSlot.PetTwo || 
                    i == 2 && type == GearItem.EquipSlot.PetThree);
                
                if (crystals[i].gameObject.activeSelf)
                    _currentCrystal = crystals[i];
            }
            
            _currentCrystal.SetState(DotAnimationState.Idle);
            HideMerge();
        }

        public void ShowMerge(Vector2 position, int index, int mergeCount)
        {
            // The container is shown only for merge index 0; any other index hides it until
            // HideMerge runs.
            _crystalsParent.gameObject.ChangeActive(index == 0);
            // Moves the container into this dot's local space; for example, position (100,50) with
            // the dot at (80,50) gives an offset of (20,0).
            _crystalsParent.anchoredPosition = position - _rect.anchoredPosition;
            
            if (index == 0 && _currentCrystal != null)
                _currentCrystal.SetState(mergeCount);
        }

        public void HideMerge()
        {
            // Unity's overloaded == is true for a destroyed component, so this lets the method be
            // called after the dot is gone.
            if (this == null || this.Destroyed())
                return;
            
            // Undoes ShowMerge: it resets the offset, makes the container visible again and puts
            // the crystal back to idle.
            _crystalsParent.anchoredPosition = Vector2.zero;

            _crystalsParent.gameObject.Activate();
            if (_currentCrystal != null)
                _currentCrystal.SetState(DotAnimationState.Idle);
        }
        
        public int GetCurrentDotId()
        {
            return _config != null ? _config.Dot.ID : 0;
        }
        
        public int GetCurrentColumn()
        {
            return _config != null && _config.Dot != null ? _config.Dot.Column : 0;
        }

        public int GetCurrentRow()
        {
            return _config != null && _config.Dot != null ? _config.Dot.Row : 0;
        }

        public void AnimateToPosition(Vector2 anchoredPosition, float time, EasingType easing, float easingParam)
        {
            // Cancels any running tween first, so a new target replaces the old one instead of
            // both fighting over the rect.
            TweensManager.RemoveAllAnimationsByCreator(this);
            
            // A time of about zero moves the rect at once with no tween.
            if (GMath.AlmostEquals(time, 0f))
            {
                _mainRect.anchoredPosition = anchoredPosition;
                return;
            }
            
            new TweenAnchoredPosition(_mainRect, _mainRect.anchoredPosition, anchoredPosition)
            {
                Time = time,
                Easing = TweenEasing.CreateSimple(easing, easingParam),
                Creator = this
            }.Play();
        }

        #endregion
    }
}
