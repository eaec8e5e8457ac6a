/*
 * Unity UI slot that shows one extract recipe: its component, its result with quality text and
 * colour, and the result's wearable-set emblem. Setup stores the recipe and callback and works out
 * once whether the recipe can be selected. It then fills the icons, name, quality, check mark,
 * button and fade mask in turn, and the later steps read the cached _isAbleToSet. Clicking an icon
 * while the recipe is selectable reports the recipe ID through the callback and shows the check
 * mark; Unselect only hides it.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLExtractRecipeSlot : ExtendedMonoBehaviour
    {
        /// <summary>
        /// Null until Setup succeeds; passing a null recipe to Setup leaves the previous recipe and
        /// view in place.
        /// </summary>
        private ExtractRecipe Recipe;

        [SerializeField]
        private Image _fadeComponent = null;
        [SerializeField]
        private RectTransform _componentParent = null;
        [SerializeField]
        private TextMeshProUGUI _resultName = null;
        [SerializeField]
        private TextMeshProUGUI _resultQuality = null;
        [SerializeField]
        private RectTransform _resultParent = null;
        [SerializeField]
        private RectTransform _emblemParent = null;
        [SerializeField]
        private UUITextMeshProColorPalette _resultQualityPalette = null;
        [SerializeField]
        private Button _buttonCollider = null;
        [SerializeField]
        private Transform _prefabToSpawn = null;
        [SerializeField]
        private Image _checkSprite = null;
        /// <summary>
        /// Colours for the fade mask; SetupFade replaces their alpha.
        /// </summary>
        [SerializeField]
        private Color _featuredMaskColor;
        [SerializeField]
        private Color _normalMaskColor;
        
        private QLItemIcon _resultIcon;
        private QLItemIcon _componentIcon;
        private QLItemIcon _emblemIcon;
        private OnQLExtractRecipeSelected _onExtractSelected;
        /// <summary>
        /// Captured once in Setup and read by the icon click handlers, so it does not change if the
        /// player gains or loses the component until Setup runs again.
        /// </summary>
        private bool _isAbleToSet;
        private bool _isFeatured;
        
        public void Setup(ExtractRecipe recipe, OnQLExtractRecipeSelected onExtractSelected, bool isFeatured = false)
        {
            if (recipe == null)
            {
                Log.Message(MessageType.Warning, "Given recipe is null");
                return;
            }
            _onExtractSelected = onExtractSelected;
            Recipe = recipe;
            _isFeatured = isFeatured;
            _isAbleToSet = Recipe != null && recipe.IsAbleToSet();
            SetupRecipeIcons();
            SetupRecipeNames();
            SetupRecipeQualities();
            SetupCheckSlot();
            SetupCollider();
            SetupFade();
        }
        
        private void SetupFade()
        {
            // The chosen colour supplies only RGB. A selectable recipe gets alpha 0, which hides
            // the mask, and any other recipe gets alpha 0.7.
            _fadeComponent.color = _isFeatured ? _featuredMaskColor : _normalMaskColor;
            var tmpColor = _fadeComponent.color;
            _fadeComponent.color = new Color(tmpColor.r, tmpColor.g, tmpColor.b, Recipe != null && _isAbleToSet ? 0f : 0.7f);    
        }

        private void SetupCollider()
        {
            // Disabled first, so a slot without a recipe stays unclickable.
            _buttonCollider.enabled = false;
            if (Recipe == null)
            {
                return;
            }

            _buttonCollider.enabled = _isAbleToSet;
        }

        private void SetupRecipeIcons()
        {
            if (Recipe == null)
            {
                return;
            }

            // Each icon is spawned once per slot and reused on later Setup calls, so refreshing
            // the slot doesn't create duplicates.
            if (_componentIcon == null)
            {
                _componentIcon = SpawnIcon(_componentParent);
            }
            if (_resultIcon == null)
            {
                _resultIcon = SpawnIcon(_resultParent);
            }
            if (_emblemIcon == null)
            {
                _emblemIcon = SpawnIcon(_emblemParent);
            }

            // Only the component and result icons are checked; without either, the slot stops
            // before any icon is configured.
            if (_resultIcon == null || _componentIcon == null)
            {
                Log.Message(MessageType.Error, "Component or result icon is null");
                return;
            }

            QLItemIcon.Config componentConfig = new QLItemIcon.Config()
            {
                Item = Recipe.Component,
                EventType = GameEventType.Unknown,
                ElementsToRemove = QLItemIcon.RemovableElement.Level,
                OnItemSelected = id =>
                {
                    if (_isAbleToSet)
                    {
                        OnClickSelect();
                    }
                },
                IconSize = Mathf.RoundToInt(_componentParent.sizeDelta.x),
                Alpha = _isAbleToSet ? 1 : 6
            };
            _componentIcon.Set(componentConfig);
            QLItemIcon.Config resultConfig = new QLItemIcon.Config
            {
                Item = Recipe.ResultItem,
                EventType = GameEventType.Unknown,
                OnItemSelected = id =>
                {
                    if (_isAbleToSet)
                    {
                        OnClickSelect();
                    }
                },
                IconSize = Mathf.RoundToInt(_resultParent.sizeDelta.x),
                ShowEmblem = true
            };
            _resultIcon.Set(resultConfig);

            var shardCombineItem = Recipe.ResultItem != null ? Recipe.ResultItem.ShardCombineItem : null;
            // Example: a shard-combine item with WearableSetID 12 shows that set's icon, while a
            // missing result, a missing shard item or a set id of 0 hides the emblem parent.
            var emblemId = shardCombineItem != null && shardCombineItem.WearableSetID > 0 ? shardCombineItem.WearableSetID : 0;
            if (emblemId == 0)
            {
                _emblemParent.gameObject.Deactivate();
                return;
            }
            var itemConfig = new QLItemIcon.Config()
            {
                Item = GameMaster.World.WearableSets.GetSetIconItem(emblemId),
                ColliderEnabled = false,
                IconSize = Mathf.RoundToInt(_emblemParent.sizeDelta.x)
            };
            _emblemIcon.Set(itemConfig);
            _emblemParent.gameObject.Activate();
        }

        private void SetupRecipeQualities()
        {
            _resultQuality.text = string.Empty;
            if (Recipe == null)
            {
                return;
            }
            // A missing result item shows the text for Unknown quality and colour index 0.
            _resultQuality.text = Lexicon.GetItemQuality(Recipe.ResultItem != null ? Recipe.ResultItem.Quality : GearItem.ItemQuality.Unknown);
            _resultQualityPalette.ColorIndex = Recipe.ResultItem != null ? Recipe.ResultItem.GetQualityColorIndex() : 0;
        }

        private void SetupRecipeNames()
        {
            _resultName.text = string.Empty;
            if (Recipe == null)
            {
                return;
            }

            // The name is shown in upper case, and is empty when there's no result.
            _resultName.text = Recipe.ResultItem != null ? Recipe.ResultItem.Name.ToUpper() : string.Empty;
        }

        private void SetupCheckSlot()
        {
            if (Recipe == null)
            {
                return;
            }

            // Uses IsCurrent, which is false when the recipe cannot be set, even if its flag is
            // on.
            _checkSprite.gameObject.SetActive(Recipe.IsCurrent);
        }

        private QLItemIcon SpawnIcon(Transform parent)
        {
            if (parent == null)
            {
                return null;
            }
            // The icon prefab is cloned, moved to this slot's layer, parented, and given identity
            // local scale, position and rotation before its QLItemIcon is returned.
            Transform go = Instantiate(_prefabToSpawn);
            if (go == null)
            {
                Log.Message(MessageType.Error, "Can't spawn prefab of item icon");
                return null;
            }

            ResourceLoader.SetLayer(go, gameObject.layer);
            go.SetParent(parent);
            go.localScale = Vector3.one;
            go.localPosition = Vector3.zero;
            go.localEulerAngles = Vector3.zero;
            return go.GetComponent<QLItemIcon>();
        }

        public void OnClickSelect()
        {
            if (_onExtractSelected != null)
            {
                // Precondition: Setup has stored a recipe, since its ID is read here.
                _onExtractSelected(Recipe.ID);
            }

            // The check mark is shown here, and Unselect is what hides it again.
            _checkSprite.gameObject.SetActive(true);
        }

        public void Unselect()
        {
            _checkSprite.gameObject.SetActive(false);
        }
    }
}
