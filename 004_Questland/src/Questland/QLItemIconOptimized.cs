/*
 * Item icon that creates its optional parts (level, amount, emblem, multipliers and so on) only
 * when they are requested. Callers pass QLItemIconElements flags to AddElements or RemoveElements.
 * Each set flag is instantiated from QLItemIconsManager's prefabs as a child of the icon. The
 * inherited label and image fields are filled through out parameters, so base-class code can use
 * them. The dictionary and the SpawnedElements mask track which parts currently exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemIconOptimized : QLItemIcon
    {
        #region Private fields

        /// <summary>
        /// Set only after the Emblem element is spawned; SetEmblem does nothing while it is null.
        /// </summary>
        private Image _emblemImage;
        /// <summary>
        /// The zero value is filtered out, so it is never treated as an element. The list is built
        /// once per type in the static constructor.
        /// </summary>
        private static readonly int[] _itemIconElements;
        #endregion

        #region Constructor

        static QLItemIconOptimized()
        {
            using (Tornelia.Stone.FlowProfiler.Flows.GetInitProfiler().Region("static QLItemIconOptimized ctor"))
            {
                _itemIconElements = Enum
                    .GetValues(typeof(QLItemIconElements))
                    .Cast<int>()
                    .Where(x => x != 0)
                    .ToArray();
            }
        }

        public QLItemIconOptimized() { }
        #endregion

        #region Properties

        /// <summary>
        /// An entry is set to null, not removed, when its element is destroyed. TryGetValue then
        /// yields null, and the element can be added again.
        /// </summary>
        private readonly Dictionary<QLItemIconElements, GameObject> _spawnedElements = new Dictionary<QLItemIconElements, GameObject>();
        /// <summary>
        /// Bit mask that mirrors the non-null dictionary entries. Bits are set and cleared together
        /// with the dictionary.
        /// </summary>
        public QLItemIconElements SpawnedElements { get; private set; }

        #endregion

        #region Methods

        protected override void CustomAwake()
        {
            // Set before base.CustomAwake so that the base initialisation reads zeroed label
            // positions.
            LevelTextPosition = Vector3.zero;
            OrblevelTextPosition = Vector3.zero;
            base.CustomAwake();
        }

        public void AddElements(QLItemIconElements elements)
        {
            AddRemoveElements(elements, true);
        }

        public void RemoveElements(QLItemIconElements elements)
        {
            AddRemoveElements(elements, false);
        }

        /// <summary>
        /// Checks each known flag against the mask. For example, with elements = Level | Amount,
        /// only those two flags pass the bit test and are added or removed; all other flags are
        /// skipped.
        /// </summary>
        private void AddRemoveElements(QLItemIconElements elements, bool add)
        {
            for (int i = 0; i < _itemIconElements.Length; i++)
            {
                int e = _itemIconElements[i];
                if (((int) elements & e) == 0) continue; 
                AddRemoveElement((QLItemIconElements) e, add);
            }
        }

        /// <summary>
        /// Add only spawns a missing element, and remove only destroys an existing one. Repeating
        /// either call with the same flags changes nothing.
        /// </summary>
        private void AddRemoveElement(QLItemIconElements element, bool add)
        {
            _spawnedElements.TryGetValue(element, out var spawned);
            
            if (spawned != null && !add)
            {
                Destroy(spawned);
                _spawnedElements[element] = null;
                SpawnedElements &= ~element;
            }
            else if(spawned == null && add)
            {
                spawned = SpawnElement(element);
                if (spawned == null)
                {
                    GLog.Error("Spawned element is null");
                    return;
                }
                // The child order comes from the integer square root of the flag value. For
                // example, a value of 16 gives index 4, 8 gives 2 (sqrt 2.83 truncated), and 1
                // gives 1.
                var siblingIndex = (int) Mathf.Sqrt((int) element);
                
                spawned.transform.SetSiblingIndex(siblingIndex);
                _spawnedElements[element] = spawned;
                SpawnedElements |= element;
            }
        }

        /// <summary>
        /// Maps each element to its prefab and to the inherited field that must point at the new
        /// object. An unknown value logs a warning and returns null, which AddRemoveElement reports
        /// as an error.
        /// </summary>
        private GameObject SpawnElement(QLItemIconElements element)
        {
            switch (element)
            {
                case QLItemIconElements.Level:
                    return SpawnLevel();
                case QLItemIconElements.BoostLevel:
                    return SpawnTextElement(QLItemIconsManager.Instance.BoostLevelElementPrefab,
                        out _boostLabel);
                case QLItemIconElements.Amount:
                    return SpawnTextElement(QLItemIconsManager.Instance.AmountElementPrefab,
                        out _amountLabel);
                case QLItemIconElements.EnhanceLevel:
                    return SpawnTextElement(QLItemIconsManager.Instance.EnhanceLevelElementPrefab,
                        out _enhanceLabel);
                case QLItemIconElements.InventoryFrame:
                    return SpawnElement(QLItemIconsManager.Instance.InventoryFrameElementPrefab,
                        out _inventoryBackgroundFrame);
                case QLItemIconElements.Emblem:
                    return SpawnImageElement(
                        QLItemIconsManager.Instance.EmblemElementPrefab, out _emblemImage);
                case QLItemIconElements.NewBadge:
                    return SpawnTextElement(QLItemIconsManager.Instance.TextNewElementPrefab,
                        out _newLabel);
                case QLItemIconElements.Price:
                    return SpawnTextElement(
                        QLItemIconsManager.Instance.TextPriceElementPrefab, out _priceLabel);
                case QLItemIconElements.Selected:
                    return SpawnElement(QLItemIconsManager.Instance.SelectedElementPrefab,
                        out _selected);
                case QLItemIconElements.Loading:
                    return SpawnElement(QLItemIconsManager.Instance.LoadingElementPrefab,
                        out _loading);
                case QLItemIconElements.MultiplierPreviewPos:
                    return SpawnElement(QLItemIconsManager.Instance.MultiplierPreviewPosElementPrefab,
                        out _multiplierPreviewPos);
                case QLItemIconElements.GearMultiplier:
                    return SpawnMultiplierElement(QLItemIconsManager.Instance.ItemMultiplierElementPrefab,
                        out _itemMultiplier);
                case QLItemIconElements.OrbMultiplier:
                    return SpawnMultiplierElement(QLItemIconsManager.Instance.OrbMultiplierElementPrefab,
                        out _orbMultiplier);
                case QLItemIconElements.TalentAvailability:
                    return SpawnTalentAvailabilityElement(QLItemIconsManager.Instance.TalentAvailabilityPrefab,
                        out _talentAvailability);
                default:
                    GLog.Warning("Unknown QLItemIconElements value", element.ToString());
                    return null;
            }
        }

        /// <summary>
        /// The level element brings both its text and its container image, and both base fields are
        /// set from that one component.
        /// </summary>
        private GameObject SpawnLevel()
        {
            var prefab = QLItemIconsManager.Instance.LevelElementPrefab;
            var spawnedElement = SpawnPrefab<QLItemIconElementLevel>(prefab);
            if (spawnedElement == null)
            {
                GLog.Error("Spawned element is null");
                return null;
            }
            _levelNumber = spawnedElement.TextComponent;
            _levelContainer = spawnedElement.ImageComponent;
            return spawnedElement.gameObject;
        }

        [CanBeNull]
        private GameObject SpawnTextElement(GameObject elementPrefab, out TextMeshProUGUI textFieldToSet)
        {
            var spawnedElement = SpawnPrefab<GameObject>(elementPrefab);
            if (spawnedElement == null)
            {
                GLog.Error("Spawned element is null");
                textFieldToSet = null;
                return null;
            }
            textFieldToSet = spawnedElement.GetComponent<TextMeshProUGUI>();
            return spawnedElement;
        }

        [CanBeNull]
        private GameObject SpawnImageElement(GameObject elementPrefab, out Image imageFieldToSet)
        {
            var spawnedElement = SpawnPrefab<GameObject>(elementPrefab);
            if (spawnedElement == null)
            {
                GLog.Error("Spawned element is null");
                imageFieldToSet = null;
                return null;
            }
            imageFieldToSet = spawnedElement.GetComponent<Image>();
            return spawnedElement;
        }

        [CanBeNull]
        private GameObject SpawnMultiplierElement(QLItemIconElementMultiplier elementPrefab,
            out QLItemIconElementMultiplier multiplierFieldToSet)
        {
            var spawnedElement = SpawnPrefab<QLItemIconElementMultiplier>(elementPrefab);
            if (spawnedElement == null)
            {
                GLog.Error("Spawned element is null");
                multiplierFieldToSet = null;
                return null;
            }
            multiplierFieldToSet = spawnedElement;
            return spawnedElement.gameObject;
        }

        [CanBeNull]
        private GameObject SpawnElement(GameObject elementPrefab, out GameObject gameObjectToSet)
        {
            if (elementPrefab == null)
            {
                GLog.Error("Element prefab is null");
                gameObjectToSet = null;
                return null;
            }

            var spawned = SpawnPrefab<GameObject>(elementPrefab);
            gameObjectToSet = spawned;
            return spawned;
        }

        [CanBeNull]
        private T SpawnPrefab<T>(T prefabObject) where T : UnityEngine.Object
        {
            if (prefabObject == null)
            {
                GLog.Error("Cannot instantiate null prefab");
                return null;
            }

            return UnityEngine.Object.Instantiate(prefabObject, transform, false);
        }

        [CanBeNull]
        private GameObject SpawnTalentAvailabilityElement(QLItemIconElementTalentAvailability elementPrefab,
            out QLItemIconElementTalentAvailability talentAvailability)
        {
            var spawnedElement = SpawnPrefab<QLItemIconElementTalentAvailability>(elementPrefab);
            if (spawnedElement == null)
            {
                GLog.Error("Spawned element is null");
                talentAvailability = null;
                return null;
            }
            talentAvailability = spawnedElement;
            return spawnedElement.gameObject;
        }

        /// <summary>
        /// The `this == null` test uses Unity's destroyed-object comparison, so calls on a
        /// destroyed icon are ignored. The transform is reparented without keeping world values,
        /// and the icon then takes the parent's layer.
        /// </summary>
        public void SetParent(Transform parent)
        {
            if (this == null || parent == null)
            {
                GLog.Info("Cannot set QLItemIconOptimized parent");
                return;
            }
            
            var thisTransform = gameObject.transform;
            thisTransform.SetParent(parent, false);

            ResourceLoader.SetLayer(thisTransform, parent.gameObject.layer);
        }

        /// <summary>
        /// Left empty, so base-class removal requests do nothing here. Elements are removed only
        /// through RemoveElements(QLItemIconElements).
        /// </summary>
        protected override void RemoveElements(RemovableElement elementsToRemove)
        {
        }

        /// <summary>
        /// Returns at once unless the Emblem element exists. A non-zero WearableSetID wins over
        /// ShardCombineItemWearableSetId. For example, set ID 0 with a shard value of 12 shows
        /// emblem 12. If neither applies, or ShowEmblem is off, the image is disabled.
        /// </summary>
        protected override void SetEmblem()
        {
            if (_emblemImage == null)
            {
                return;
            }
            
            var enabled = false;
            uint id = 0;
            if (_config.ShowEmblem && Item != null)
            {
                if (Item.WearableSetID != 0)
                {
                    id = Item.WearableSetID;
                    enabled = true;
                }
                else if (Item.ShardCombineItemWearableSetId.HasValue)
                {
                    id = Item.ShardCombineItemWearableSetId.Value;
                    enabled = true;
                }
            }

            if (!enabled)
            {
                if (_emblemImage != null)
                {
                    _emblemImage.enabled = false;
                }
                return;
            }
            
            QLItemIconEmblemCache.Instance.LoadEmblemIcon(id, _emblemImage);
            _emblemImage.enabled = true;
        }
        
        /// <summary>
        /// Spawns the multiplier element on demand. If it already exists, AddElements leaves it in
        /// place.
        /// </summary>
        protected override void SpawnMultiplierElements(bool forOrb)
        {
            AddElements(forOrb ? QLItemIconElements.OrbMultiplier : QLItemIconElements.GearMultiplier);
        }
        #endregion
    }
}
