/*
 * Shows the battle event multipliers page: a top banner, one tier of bonus slots per multiplier
 * row, the current multiplier and an ended overlay. Spawned slot views are first assigned to the
 * inspector-configured tiers in OnSlotsSpawned, and only after that does Setup run, on RefreshRows
 * events or when the panel is re-enabled. Setup picks either the generated banner made from
 * featured item icons or a downloaded banner graphic, and falls back to the downloaded one when
 * generation fails. Update checks event availability every frame, and the link buttons call
 * LinksButtonClicked to open a popup for one tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Questland
{
    public class EventModifiersPanelBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private RawImage _pngHeaderTarget;
        [SerializeField]
        private RectTransform _bundleTarget;
        
        /// <summary>
        /// Tier entries are matched by index with the spawner's groups of slot views, so entry i
        /// receives group i.
        /// </summary>
        [SerializeField]
        private List<EventMultiplierTier> _tiersSetup;
       
        [SerializeField]
        private SwitchBehaviour _isEventEnded;

        [SerializeField]
        private TextMeshProUGUI _currentMultiplierLabel;

        [SerializeField]
        private GameObject _staticBackgroundElements;

        [SerializeField]
        private GameObject _generatedIconsElements;
        
        [SerializeField]
        private Transform[] _itemsParents;

        [SerializeField]
        private TextMeshProUGUI _emblemMultiplierText;

        [SerializeField]
        private Transform[] _orbsParents;

        
        /// <summary>
        /// Only shown as the "x" label beside the emblem icon in the generated banner.
        /// </summary>
        [SerializeField]
        private int _featuredEmblemMultiplier = 4;

        /// <summary>
        /// The instance created from a downloaded prefab banner. It is destroyed before a different
        /// banner is loaded.
        /// </summary>
        private GameObject _spawnedTopBarBundle;
        /// <summary>
        /// Set when the downloaded banner is a texture. Together with _spawnedTopBarBundle, it
        /// tells SetupTopBar whether a banner is already shown.
        /// </summary>
        private Texture2D _spriteTopBarBundle;
        /// <summary>
        /// The TopBarGraphicId of the banner currently shown, or -1 while nothing is loaded, so an
        /// unchanged id can skip the reload.
        /// </summary>
        private int _spawnedTopBarBundleId;
        /// <summary>
        /// Stays false until OnSlotsSpawned has run, so OnEnable does not set up tiers that have no
        /// slot views yet.
        /// </summary>
        private bool _hasSlotsSpawned;
        /// <summary>
        /// Every icon created by the generated banner, kept so that the next generation can destroy
        /// them and not stack duplicates.
        /// </summary>
        private readonly List<GameObject> _generatedIcons = new List<GameObject>();
        
        /// <summary>
        /// Read through GameMaster on each access rather than cached, so the current event's data
        /// is always used.
        /// </summary>
        private BattleEventMultipliers Multipliers => GameMaster.World.BattleEvent.EventMultipliers;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.RefreshRows);
            base.Awake();
        }

        /// <summary>
        /// SpawnedObjects holds one group of objects per tier. Each group becomes that tier's slot
        /// list through its EventBattleModifierSlotBehaviour components. There must be at least as
        /// many tier entries as groups, or indexing _tiersSetup fails.
        /// </summary>
        public void OnSlotsSpawned(TemplateSpawnerBehaviour spawner)
        {
            var elements = spawner.Spawner.SpawnedObjects;

            for (var i = 0; i < elements.Length; i++)
            {
                var e = elements[i];
                _tiersSetup[i].Slots = e.Select( x => x.GetComponent<EventBattleModifierSlotBehaviour>()).ToList();

            }

            // Setup runs only after every tier has its Slots, because EventMultiplierTier.Setup
            // indexes into them.
            Setup();

            _hasSlotsSpawned = true;

        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.RefreshRows:
                    Setup();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            if (_hasSlotsSpawned)
            {
                Setup();
            }
            
            base.OnEnable();
        }

        private void Setup()
        {
            // The generated banner needs at least three featured wearables and three featured
            // orbs. When there are fewer, SetupTopBarGenerated returns false and the downloaded
            // banner is used instead.
            if (GameMaster.Flags.UseGeneratedBattleEventTopPanel)
            {
                if (!SetupTopBarGenerated())
                {
                    GLog.Info("BE Multipliers featured items generated top bar generation failed. Fallbacking to PNG");
                    SetupTopBar();
                }
            }
            else
            {
                SetupTopBar();
            }

            SetupTiers();
            SetupCurrentMultiplier();
        }

        private void SetupCurrentMultiplier()
        {
            if (_currentMultiplierLabel != null)
            {
                _currentMultiplierLabel.text = $"x{Multipliers.CurrentMultiplier}";
            }
        }

        private void Update()
        {
            // Runs every frame, so the ended state switches as soon as the event stops being
            // available, without waiting for a refresh event.
            var show = GameMaster.World.BattleEvent.IsEventAvailable();
            
            _isEventEnded.SetValue(!show, show);
        }

        private void SetupTiers()
        {
            var count = _tiersSetup.Count;

            for (var i = 0; i < count; i++)
            {
                _tiersSetup[i].Setup();
            }
        }

        private bool SetupTopBarGenerated()
        {
            // Unity's overloaded == makes a destroyed component compare equal to null. Returning
            // true here stops the caller from falling back to the PNG path on a dead object.
            if( this == null || this.Destroyed() )
            {
                return true;
            }
            
            // The generated container is turned on and the static background off before the icons
            // are built. If building fails, SetupTopBar swaps the two back.
            _generatedIconsElements.SetActive(true);
            _staticBackgroundElements.SetActive(false);
            
            return SetItemsFromFeatureItems();
        }

        private bool SetItemsFromFeatureItems()
        {
            // Icons from an earlier call are destroyed before new ones are created under the parents.
            foreach (var oldIcon in _generatedIcons)
            {
                if (oldIcon != null)
                {
                    Destroy(oldIcon);
                }
            }
            _generatedIcons.Clear();

            var multipliersData = Di.Resolve<BattleEvent>().EventMultipliers;
            // Featured entries without a resolvable gear item are dropped before the
            // three-wearable and three-orb minimums are checked.
            var items = multipliersData.FeaturedItems.Values.Select(x => x.GetGearItem()).Where( x => x != null).ToArray();

            var wearables = items.Where(x => x.IsWearable()).ToArray();
            var orbs = items.Where(x => x.IsOrb).ToArray();

            // When this returns false, the old icons have already been destroyed and no new ones
            // made, which leaves the generated parents empty for the fallback.
            if (wearables.Length < 3)
            {
                GLog.Warning("Multiplier featured wearable items count is less than 3");
                return false;
            }

            if (orbs.Length < 3)
            {
                GLog.Warning("Multiplier featured orbs count is less than 3");
                return false;
            }

            // Item parent 2 is kept for the set emblem created by SetEmblemIcon, so the third
            // wearable goes to parent 3.
            SetItemIcon(wearables[0].TemplateID, 0);
            SetItemIcon(wearables[1].TemplateID, 1);
            SetItemIcon(wearables[2].TemplateID, 3);

            // The three orbs shrink in display size from 80 to 70 to 60 in the order they come
            // from the featured data.
            SetOrbIcon(orbs[0].TemplateID, 0, 80);
            SetOrbIcon(orbs[1].TemplateID, 1, 70);
            SetOrbIcon(orbs[2].TemplateID, 2, 60);
            
            SetEmblemIcon(multipliersData.PromotedWearableSet, _featuredEmblemMultiplier);

            return true;
        }
        
        private void SetMockupItems()
        {
            SetItemIcon(4381, 0);
            SetItemIcon(4405, 1);
            SetItemIcon(4785, 3);

            SetOrbIcon(4781, 2, 60);
            SetOrbIcon(4789, 1, 70);
            SetOrbIcon(4791, 0, 80);
            
            SetEmblemIcon(11, 4);
        }

        /// <summary>
        /// The item is made from its template id alone with a second argument of 0. The amount and
        /// level badges are removed so only the item art shows.
        /// </summary>
        private void SetItemIcon(uint itemTemplateId, int slotIndex)
        {
            var parent = _itemsParents[slotIndex];

            var icon = ResourceLoader.CreateIcon(parent);
            _generatedIcons.Add(icon.gameObject);
            
            icon.Set(new QLItemIcon.Config
            {
                Item = GearItem.CreateItem(itemTemplateId, 0),
                ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
            });
        }

        /// <summary>
        /// Orbs use the preview icon type at the requested size, with the multiplier badge that
        /// preview icons can carry.
        /// </summary>
        private void SetOrbIcon(uint orbTemplateId, int slotIndex, int size)
        {
            var parent = _orbsParents[slotIndex];

            var icon = ResourceLoader.CreateIcon(parent);
            _generatedIcons.Add(icon.gameObject);

            icon.Set(new QLItemIcon.Config
            {
                Item = GearItem.CreateItem(orbTemplateId, 0),
                ElementsToRemove = QLItemIcon.RemovableElement.Level,
                IconType = IconType.Preview,
                IconSize = size,
                ShowMultiplierOnPreviewIcon = true
            });
        }
        
        /// <summary>
        /// The emblem always goes under _itemsParents[2]. It is the set's icon item at size 90, and
        /// its multiplier appears in a separate text as, for example, "x4".
        /// </summary>
        private void SetEmblemIcon(uint wearableSetId, int multiplier)
        {
            var item = GameMaster.World.WearableSets.GetSetIconItem(wearableSetId);
            var parent = _itemsParents[2];

            var icon = ResourceLoader.CreateIcon(parent);
            _generatedIcons.Add(icon.gameObject);
            
            icon.Set(new QLItemIcon.Config
            {
                Item = item,
                ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
                IconSize = 90
            });
            
            _emblemMultiplierText.text = "x" + multiplier;
        }

        private void SetupTopBar()
        {
            if( this == null || this.Destroyed() )
            {
                return;
            }

            _generatedIconsElements.SetActive(false);
            _staticBackgroundElements.SetActive(true);

            // A banner counts as shown when either a prefab instance or a texture exists. A
            // matching id then means the load can be skipped.
            if (_spawnedTopBarBundle != null || _spriteTopBarBundle != null )
            {
                if (_spawnedTopBarBundleId == Multipliers.TopBarGraphicId)
                {
                    return;
                }
            }

            // The id is captured now because the load finishes later, so the callback records the
            // id that was requested.
            var tmpId = Multipliers.TopBarGraphicId;

            if ( _spawnedTopBarBundle != null )
            {
                Destroy(_spawnedTopBarBundle);
                _spawnedTopBarBundle = null;
            }

            _pngHeaderTarget.gameObject.Deactivate();
            _bundleTarget.gameObject.Deactivate();
            
            _spriteTopBarBundle = null;

            // Both targets are hidden and the id reset before loading, so a failed or null load
            // does not leave the old banner marked as current.
            _spawnedTopBarBundleId = -1;
            
            var topBarBundle = Multipliers.GetTopBarBundle;
            if (topBarBundle == null)
            {
                GLog.Warning("Top bar bundle for multipliers page is null");
                return;
            }

            // The callback can arrive after the panel is destroyed, so it checks again before it
            // touches any fields. A prefab takes priority over a texture when both are given.
            ResourceLoader.LoadGameObjectOrTexture(topBarBundle, (obj, texture) =>
            {
                if( this == null || this.Destroyed() )
                {
                    return;
                }

                _spawnedTopBarBundleId = tmpId;

                if (obj != null)
                {
                    OnGameObjectLoaded(obj);
                }
                else if (texture != null)
                {
                    OnTextureLoaded(texture);
                }
                else
                {
                    GLog.Error("No texture nor GameObject was loaded");
                }
            });
        }

        private void OnTextureLoaded(Texture2D texture)
        {
            if( this == null || this.Destroyed() || _pngHeaderTarget == null)
            {
                return;
            }
            
            _spriteTopBarBundle = texture;
            _pngHeaderTarget.texture = texture;
            _pngHeaderTarget.gameObject.Activate();
        }

        /// <summary>
        /// The prefab is instantiated under the bundle target with worldPositionStays false, so it
        /// takes on the target's local layout.
        /// </summary>
        private void OnGameObjectLoaded(GameObject loadedObject)
        {
            if( this == null || this.Destroyed() || _bundleTarget == null )
            {
                return;
            }

            _bundleTarget.gameObject.Activate();

            _spawnedTopBarBundle = Instantiate(loadedObject, _bundleTarget, false);
        }

        public void OnClickTop()
        {
            PopupManager.Instance.ShowIfNotVisible(PopupType.FeaturedItemsPopup);
        }
        
        /// <summary>
        /// The call is ignored when the links popup is already open. The popup receives the tier
        /// index and an array copy of that tier's slot views.
        /// </summary>
        public void LinksButtonClicked(int index)
        {
            if (PopupManager.Instance.IsPopupVisible(PopupType.MultiplierLinks))
            {
                return;
            }
            
            // The index comes from the inspector-set value on EventMultiplierLinks, so a value
            // outside the tier list is logged and nothing opens.
            if (index < 0 || _tiersSetup.Count <= index)
            {
                GLog.Error("Event Multipliers Links: invalid index: " + index);
                return;
            }

            var data = _tiersSetup[index];
            
            var popupParams = new MultiplierLinksPopupParams
            {
                BonusesSlotNumber = index,
                Slots = data.Slots.ToArray()
            };

            PopupManager.Instance.ShowPopup(PopupType.MultiplierLinks, popupParams);
        }
    }
}
