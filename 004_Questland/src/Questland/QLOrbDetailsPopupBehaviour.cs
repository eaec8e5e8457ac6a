/*
 * Shows a popup describing one orb. Show takes an optional Config and stores its orb and amount
 * flag. Setup then fills the name, quality, icon, stat, enhance level, bonus item icons and
 * potential; each step clears its field first, so a null orb leaves the popup blank. After that,
 * SetHeight grows the position container to fit the bonus grid, and UpdatePosition moves it to the
 * top or bottom location depending on where the touch is. While the popup is open, Update keeps
 * repositioning it and closes it once the gesture is no longer a single touch.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Questland
{
    public class QLOrbDetailsPopupBehaviour : GenericPopupBehaviour
    {
        /// <summary>
        /// Parameter object for Show; any other parameter type leaves the orb null.
        /// </summary>
        public class Config
        {
            public GearItem Orb;
            public bool ShowAmount;
        }

        /// <summary>
        /// Used by SetHeight: every full group of seven bonus icons adds one ROW_HEIGHT to the
        /// container.
        /// </summary>
        private const int ITEMS_PER_ROW = 7;
        private const int ROW_HEIGHT = 80;
        private const int BONUS_ICON_SIZE = 75;
        private const string TAG_I_POTENTIAL = "I_POTENTIAL";

        [SerializeField]
        private TextMeshProUGUI _quality;

        [SerializeField]
        private TextMeshProUGUI _name;

        [SerializeField]
        private TextMeshProUGUI _potential;

        [SerializeField]
        private TextMeshProUGUI _enhance;

        [SerializeField]
        private TextMeshProUGUI _stat;

        [SerializeField]
        private UUITextMeshProColorPalette _qualityPalette;

        [SerializeField]
        private RectTransform _itemParent;

        [SerializeField]
        private GameObject _itemPrefab;

        [SerializeField]
        private List<Image> _statIcons;

        [SerializeField]
        private TextMeshProUGUI _bonus;

        [SerializeField]
        private GridLayoutGroup _bonusesGrid;

        [SerializeField]
        private RectTransform _positionContainer;

        /// <summary>
        /// Fraction of the screen height used as the threshold in UpdatePosition; a touch above it
        /// puts the container at _bottomLocation, otherwise at _topLocation.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float _swithcCenterPosition = 0.5f;

        [SerializeField]
        private Single _bottomLocation;

        [SerializeField]
        private Single _topLocation;

        private RectTransform _bonusesContainer;
        /// <summary>
        /// Container height captured in Awake before SetHeight first resizes it, so every Show
        /// grows from the same base instead of adding to the last size.
        /// </summary>
        private float _initialHeight;
        private QLItemIcon  _spawnedOrb;
        /// <summary>
        /// Pool of bonus icons that only grows; icons beyond the current orb's bonus count are kept
        /// but deactivated.
        /// </summary>
        private List<QLItemIcon> _bonusIcons = new List<QLItemIcon>();
        private GearItem    _orb;
        private bool _showAmount;

        public override TweenBase Show(object parameter)
        {
            // Cleared first so a missing or wrong-typed parameter shows an empty popup rather than
            // the previous orb.
            _orb = null;

            var config = parameter as Config;
            if (config != null) {
                _orb = config.Orb;
                _showAmount = config.ShowAmount;
            }

            // Content and height are filled in before base.Show runs.
            Setup();
            return base.Show(parameter);
        }
        protected override void Awake()
        {
            _initialHeight = _positionContainer.rect.height;
            _bonusesContainer = _bonusesGrid == null ? null : _bonusesGrid.GetComponent<RectTransform>();

            base.Awake();
        }

        protected void Update()
        {
            // The popup only lives while exactly one touch is held; lifting the finger or adding a
            // second one closes it.
            if(!GestureRecognizer.IsSingleTouch())
            {
                CloseSelf();
                return;
            }
            
            UpdatePosition();

        }

        private void Setup()
        {
            if (_orb == null)
            {
                Log.Message(MessageType.Warning, "Orb is null");
            }

            SetupName();
            SetupQuality();
            SetupOrbIcon();
            SetupStat();
            SetupStatIcon();
            SetupEnhanceLevel();
            SetBonusIcons();
            SetupPotential();
            SetHeight();
            UpdatePosition();

        }

        protected void UpdatePosition()
        {
            // With no touch there is no position to react to, so the container keeps its last
            // place.
            if (!GestureRecognizer.IsAnyTouch())
                return;

            var position = GestureRecognizer.CurrentPosition().y;

            // Unity screen y grows upward: with a 1920 high screen and 0.5, the threshold is 960,
            // so a touch at y 1200 moves the popup to the bottom location, away from the finger.
            _positionContainer.anchoredPosition = position > Screen.height * _swithcCenterPosition
                ? new Vector2(0, _bottomLocation)
                : new Vector2(0, _topLocation);
        }

        private void SetBonusIcons()
        {
            if (_orb == null)
            {
                _bonusesGrid.gameObject.SetActive(false);
                return;
            }

            // A null bonus list is treated as empty, which hides the grid.
            var items = GameMaster.World.ItemTemplates.GetTemplateData(_orb.TemplateID).BonusItems ?? new List<uint>();

            _bonusesGrid.gameObject.SetActive(items.Count > 0);

            // Grows the pool only by the shortfall: with 3 pooled icons and 5 bonus items, two
            // icons are created under this transform and then moved into the grid.
            if (items.Count > _bonusIcons.Count)
            {
                var count = items.Count - _bonusIcons.Count;
                for (var i = 0; i < count; i++)
                {
                    var icon = GetIcon(transform);
                    _bonusIcons.Add(icon);
                    icon.transform.SetParent(_bonusesGrid.transform);
                }
            }

            var activeItems = items.Count;
            var icons = _bonusIcons.Count;
            // Every pooled icon is deactivated first; only the first activeItems are reactivated,
            // and items flagged IsHiddenInOrbList keep their slot inactive.
            for (var i = 0; i < icons; i++)
            {
                _bonusIcons[i].gameObject.SetActive(false);

                if (i >= activeItems) continue;

                var sourceItem = GearItem.CreateItem(items[i], 1);

                if (sourceItem.IsHiddenInOrbList)
                {
                    continue;
                }

                var bIcon = _bonusIcons[i];
                bIcon.Set(new QLItemIcon.Config()
                {
                    Item = sourceItem,
                    IconSize = BONUS_ICON_SIZE,
                    EventType = GameEventType.Unknown
                });
                bIcon.gameObject.SetActive(true);
            }

            if (_bonus != null) _bonus.text = Lexicon.GetByTextTag("I_THIS_ORB_BONUS");
        }

        private void SetHeight()
        {
            if (_bonusesContainer == null)
            {
                Log.Message(MessageType.Error, "There is no bonuses grid container bound!");
                return;
            }

            // Integer division counts only full rows of pooled icons, inactive ones included: 6
            // icons give 0 extra rows, 15 give 2, that is 160 extra units. On top of that, the
            // grid's own height is added, at least one icon size.
            var rows = (_bonusIcons?.Count ?? 0)/ITEMS_PER_ROW;
            var requiredHeight = rows * ROW_HEIGHT;
            var size = _positionContainer.sizeDelta;
            size.y = _initialHeight + Mathf.Max(BONUS_ICON_SIZE, _bonusesContainer.rect.height) + requiredHeight;
            _positionContainer.sizeDelta = size;
        }

        private void SetupEnhanceLevel()
        {
            // Nothing is shown for a missing orb or for a level of zero or below; level 3 shows
            // "+3".
            _enhance.text = String.Empty;

            if (_orb == null || _orb.EnhanceLevel <= 0) return;

            _enhance.text = String.Format("+{0}", _orb.EnhanceLevel);
        }

        private void SetupName()
        {
            _name.text = string.Empty;

            if (_orb == null) return;

            _name.text = _orb.Name.ToUpperInvariant();
        }      

        private void SetupPotential()
        {
            _potential.text = string.Empty;

            if (_orb == null) return;

            _potential.text = String.Format("{0}: {1}", Lexicon.GetByTextTag(TAG_I_POTENTIAL), _orb.Potential);
        }

        private void SetupQuality()
        {
            _quality.text = string.Empty;
            // Resets the palette to index 0 and reapplies it, so a null orb doesn't keep the
            // previous orb's color.
            _qualityPalette.ColorIndex = 0;
            _qualityPalette.updateColor();

            if (_orb == null)
                return;

            _quality.text = Lexicon.GetItemQuality(_orb.Quality);
            _qualityPalette.ColorIndex = _orb.GetQualityColorIndex();
            _qualityPalette.updateColor();
        }

        private void SetupStat()
        {
            _stat.text = string.Empty;

            if (_orb == null || _orb.GetOrbType() == GearItem.StatType.Unknown)
                return;

            _stat.text = String.Format("+{0} {1}", StringFormatter.StatNumber(_orb.GetOrbStat(), false),
                                                   Lexicon.GetStatShortcut(_orb.GetOrbType()).ToUpperInvariant());
        }

        private void SetupStatIcon()
        {
            // All icons are hidden first. The switch then shows index 0 for Health, 1 for Attack
            // and 2 for Defence, so the list needs at least three entries; any other type leaves
            // none visible.
            for (int i = 0, l = _statIcons.Count; i < l; i++)
            {
                _statIcons[i].gameObject.SetActive(false);
            }

            if (_orb == null) return;

            switch (_orb.GetOrbType())
            {
                case GearItem.StatType.Health:
                    _statIcons[0].gameObject.SetActive(true);
                    break;
                case GearItem.StatType.Attack:
                    _statIcons[1].gameObject.SetActive(true);
                    break;
                case GearItem.StatType.Defence:
                    _statIcons[2].gameObject.SetActive(true);
                    break;
            }
        }

        private void SetupOrbIcon()
        {
            // The main icon is created once and reused across Shows.
            if (_spawnedOrb == null)
            {
                _spawnedOrb = GetIcon(_itemParent.transform);
            }

            if (_orb == null)
            {
                _spawnedOrb.gameObject.SetActive(false);
                return;
            }
            _spawnedOrb.gameObject.SetActive(true);

            // Icon size follows the parent's current width truncated to whole units; the amount
            // text is removed unless Config.ShowAmount was set.
            var config = new QLItemIcon.Config()
            {
                Item = _orb,
                IconSize = (int)_itemParent.GetComponent<RectTransform>().rect.width,
                ElementsToRemove = _showAmount ? QLItemIcon.RemovableElement.None : QLItemIcon.RemovableElement.AmountText,
                EventType = GameEventType.Unknown
            };
            _spawnedOrb.Set(config);
            _spawnedOrb.DisableCollider();
        }

        /// <summary>
        /// Instantiates the item prefab under parent with a zeroed local transform and returns its
        /// QLItemIcon. A clone without that component is destroyed and null is returned; a failed
        /// instantiation also returns null.
        /// </summary>
        private QLItemIcon GetIcon(Transform parent)
        {
            var spawned = Instantiate(_itemPrefab);
            if (spawned == null)
            {
                Log.Message(MessageType.Error, "spawned prefab is nulled");
                return null;
            }

            var transform = spawned.transform;
            transform.SetParent(parent);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;

            var spawnedBehaviour = spawned.GetComponent<QLItemIcon>();
            if (spawnedBehaviour != null)
            {
                return spawnedBehaviour;
            }

            Destroy(spawned);
            Log.Message(MessageType.Error, "Spawned slot doesn't contain behaviour");
            return null;
        }
    }
}
