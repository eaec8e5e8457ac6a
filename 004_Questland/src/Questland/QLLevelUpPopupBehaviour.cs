/*
 * Runs the level-up popup. Show takes a Config with reward data and stat gains, plays a jingle,
 * sets the level-up status on the app review tracker, and fills the reward list, the hero's level
 * and name, the energy, orb and gear rows, and the light-ray tweens. The point light pulses
 * without end: each alpha tween, when finished, is replaced by one running the other way. The hero
 * render camera follows the popup's enable, disable and destroy cycle. Claiming opens at most one
 * feature-unlock popup for the hero's current level and then closes.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLLevelUpPopupBehaviour : GenericPopupBehaviour
    {
        /// <summary>
        /// Passed to Show. A null RewardData yields no reward slots; AddedEnergy or AddedItemLvl of
        /// zero or less hides its row.
        /// </summary>
        public class Config
        {
            public RewardData RewardData;
            public int AddedEnergy;
            public int AddedItemLvl;
            /// <summary>
            /// Set by ShowFeatureUnlock, so claiming again with the same Config instance does not
            /// open the feature popup a second time.
            /// </summary>
            public bool FeatureUnlockWasShown;
        }
        
        [Header("Lights")]
        
        [SerializeField]
        private RectTransform _lightRaysParent;

        /// <summary>
        /// Alpha range of the point light pulse; each single direction of the pulse lasts
        /// _pointLightTweenDuration.
        /// </summary>
        [SerializeField]
        private float _pointLightTweenMin = 0.8f;

        [SerializeField]
        private float _pointLightTweenMax = 1f;

        [SerializeField]
        private float _pointLightTweenDuration = 3f;

        [SerializeField]
        private Image _pointLightImage;

        [Header("Texts")]
        
        [SerializeField]
        private TMPro.TextMeshProUGUI _levelText;

        [SerializeField]
        private TMPro.TextMeshProUGUI _energyMaxText;

        [SerializeField]
        private TMPro.TextMeshProUGUI _energyMaxIconText;

        [SerializeField]
        private TMPro.TextMeshProUGUI _orbMaxText;

        [SerializeField]
        private TMPro.TextMeshProUGUI _gearMaxText;

        [Header("Values")]
        
        [SerializeField]
        private TMPro.TextMeshProUGUI _levelValue;

        [SerializeField]
        private TMPro.TextMeshProUGUI _energyMaxValue;

        [SerializeField]
        private TMPro.TextMeshProUGUI _orbMaxValue;

        [SerializeField]
        private TMPro.TextMeshProUGUI _gearMaxValue;

        [SerializeField]
        private TMPro.TextMeshProUGUI _name;
        
        [Header("Misc")]

        [SerializeField]
        private GameObject _energyParent;

        [SerializeField]
        private GameObject _orbParent;

        [SerializeField]
        private GameObject _gearParent;

        [SerializeField]
        private QLButtonLoader _buttonClaim;
        
        [SerializeField]
        private QLButtonLoader _buttonUpgradeGear;

        [SerializeField]
        private Camera _heroRendererCamera;

        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private RectTransform _rewardSlotPrefab;

        [SerializeField]
        private RectTransform _rewardsContainer;
        
        /// <summary>
        /// Filled by SetupRewards; ResetSlots destroys and empties it at the start of every show,
        /// so slots are not reused across shows.
        /// </summary>
        private readonly List<QLRewardPopupSlot> _spawnedSlots = new List<QLRewardPopupSlot>();


        private Config _config;
        private Reward _reward;

        private TweenImageAlpha _pointLightTween;
        private TweenScale _lightRaysScaleTween;
        private TweenRotation _lightRaysRotationTween;

        public override TweenBase Show(object parameter)
        {
            // The old reward is dropped; a parameter that is not a Config becomes null, and Setup
            // then logs an error and hides the stat rows.
            _reward = null;
            _config = parameter as Config;
            Audio.PlayJingle("level_up");
            GameMaster.World.AppReview.SetLevelUpStatus(true);
            Setup();
            if (_buttonUpgradeGear != null)
            {
                // Visibility comes from a global flag; the parent layout is then rebuilt at once
                // so the button row takes its new size before the popup shows.
                _buttonUpgradeGear.gameObject.ChangeActive(GameMaster.Flags.LevelUpPopupUpgradeGearButton);
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_buttonUpgradeGear.transform.parent);
            }
            return base.Show(parameter);
        }

        public void OnClickClaim()
        {
            // The feature-unlock popup is requested before this popup closes itself.
            ShowFeatureUnlock();
            CloseSelf();
        }

        public void OnClickUpgradeGear()
        {
            // Every popup closes before switching to the hero screen.
            PopupManager.Instance.CloseAllPopups();
            GameMaster.Switcher.GoToPlace(Place.Hero);
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
            // Created after base.Awake and before the first OnEnable, which plays it and needs it
            // to exist.
            CreatePointLightTween();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            RenderTextureGenerator.OnParentEnable(_heroRendererCamera);
            _pointLightTween.Play();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            RenderTextureGenerator.OnParentDisable(_heroRendererCamera);
            // Stops every tween this popup created, including the point light and the ray tweens;
            // OnEnable plays the point light again.
            TweensManager.RemoveAllAnimationsByCreator(this);
        }

        protected void OnDestroy()
        {
            RenderTextureGenerator.OnParentDestroy(_heroRendererCamera);
            TweensManager.RemoveAllAnimationsByCreator(this);
            _pointLightTween = null;
        }

        private void ShowFeatureUnlock()
        {
            // Nothing happens a second time for the same Config; with a null Config the guard
            // never applies, so every claim looks up features again.
            if (_config != null && _config.FeatureUnlockWasShown)
            {
                return;
            }

            if (_config != null)
            {
                _config.FeatureUnlockWasShown = true;
            }
            
            // The level is read from world data at click time, not from the Config.
            int level = GameMaster.World.Hero.Data.Level;
            List<FeatureType> featuresOnLevel = GameMaster.World.FeaturesUnlock.GetFeaturesOnLevel(level);
            // Only the first feature that is not Undefined and has a graphic gets a popup;
            // features before it without a graphic are just logged, and later ones on the same
            // level are not shown.
            for (int i = 0, count = featuresOnLevel.Count; i < count; i++)
            {
                if (featuresOnLevel[i] == FeatureType.Undefined)
                {
                    continue;
                }

                if (ResourceLoader.HasFeatureUnlockGraphic(featuresOnLevel[i]))
                {
                    PopupManager.Instance.ShowPopup(PopupType.FeatureUnlock, featuresOnLevel[i]);
                    break;
                }
                else
                {
                    Log.Message(MessageType.Debug, "There is no feature unlock graphic.", "feature type: " + featuresOnLevel[i]);
                }
            }
        }

        private void CreatePointLightTween()
        {
            // Direction flips each cycle: no tween yet gives false, a non-reversed predecessor
            // gives true, a reversed one gives false, so min→max alternates with max→min.
            var reversed = _pointLightTween != null && _pointLightTween.Reversed == false;
            _pointLightTween = new TweenImageAlpha(_pointLightImage, _pointLightTweenMin, _pointLightTweenMax)
            {
                Time      = _pointLightTweenDuration,
                OnFinish  = OnPointLightTweenComplete,
                Reversed  = reversed,
                Creator   = this
            };
        }

        /// <summary>
        /// OnFinish callback; rebuilding with the flipped direction and playing keeps the pulse
        /// running for as long as tweens are allowed to finish.
        /// </summary>
        private void OnPointLightTweenComplete()
        {
            CreatePointLightTween();
            _pointLightTween.Play();
        }

        protected override void UpdateLocalization()
        {
            const string TAG_B_LEVEL = "B_LEVEL";
            const string TAG_T_MAX_ENERGY = "T_MAX_ENERGY";
            const string TAG_T_ITEM_LEVEL = "T_ITEM_LEVEL";
            const string TAG_I_MAX = "I_MAX";
            const string TAG_B_CLAIM = "B_CLAIM";
            const string TAG_T_ORB_LEVEL = "T_ORB_LEVEL";

            _levelText.text = Lexicon.GetByTextTag(TAG_B_LEVEL);
            _energyMaxText.text = Lexicon.GetByTextTag(TAG_T_MAX_ENERGY);
            _energyMaxIconText.text = Lexicon.GetByTextTag(TAG_I_MAX);
            _orbMaxText.text = Lexicon.GetByTextTag(TAG_T_ORB_LEVEL);
            _gearMaxText.text = Lexicon.GetByTextTag(TAG_T_ITEM_LEVEL);
            _buttonClaim.UpdateContent(Lexicon.GetByTextTag(TAG_B_CLAIM));

            base.UpdateLocalization();
        }

        private void Setup()
        {
            if (_config == null)
            {
                Log.Message(MessageType.Error, "Level up config is null");
            }

            // A fresh Reward is built from the RewardData on each show; SetupRewards reads it, so
            // this must come first.
            _reward = _config != null && _config.RewardData != null
                ? Reward.Create<Reward>(_config.RewardData)
                : null;

            SetupRewards();
            SetupLevel();
            SetupName();
            SetupItemLevel();
            SetupMaxEnergy();
            SetupOrbLevel();
            SetupTween();
        }

        private void SetupOrbLevel()
        {
            _orbMaxValue.text = string.Empty;
            if (_config == null)
            {
                _orbParent.SetActive(false);
                return;
            }

            // The row hides for zero or negative gains, but the value text is still written from
            // AddedItemLvl.
            _orbParent.SetActive(_config.AddedItemLvl > 0);
            _orbMaxValue.text = _config.AddedItemLvl.ToString();
        }

        private void SetupTween()
        {
            // Rays start at zero scale so the scale tween grows them from nothing; rotation resets
            // so the loop begins at 0 degrees.
            _lightRaysParent.localScale = Vector3.zero;
            _lightRaysParent.localRotation = Quaternion.identity;
            
            _lightRaysScaleTween = new TweenScale(_lightRaysParent.transform, Vector3.zero, Vector3.one)
            {
                Creator = this
            };
            
            // One full turn about Z every 45 seconds, repeating.
            _lightRaysRotationTween = new TweenRotation(_lightRaysParent.transform, Vector3.zero, new Vector3(0,0,360))
            {
                Creator = this,
                Loop = true,
                Time = 45f
            };
            
            _lightRaysScaleTween.Play();
            _lightRaysRotationTween.Play();
        }

        private void SetupLevel()
        {
            _levelValue.text = string.Empty;
            
            // A missing hero or stats leaves the label blank instead of failing.
            if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
            {
                return;
            }
            
            _levelValue.text = GameMaster.Hero.Stats.Level.ToString();
        }

        private void SetupName()
        {
            _name.text = string.Empty;
            
            if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
            {
                return;
            }
            
            _name.text = GameMaster.Hero.Stats.Name;
        }
        
        private void SetupMaxEnergy()
        {
            _energyMaxValue.text = string.Empty;
            if (_config == null)
            {
                _energyParent.SetActive(false);
                return;
            }

            // Prefixed with a plus, e.g. AddedEnergy 5 shows "+5"; zero writes "+0" but the row is
            // hidden.
            _energyMaxValue.text = "+" + _config.AddedEnergy;
            _energyParent.SetActive(_config.AddedEnergy > 0);
        }

        private void SetupItemLevel()
        {
            _gearMaxValue.text = string.Empty;
            if (_config == null)
            {
                _gearParent.SetActive(false);
                return;
            }

            _gearParent.SetActive(_config.AddedItemLvl > 0);
            _gearMaxValue.text = _config.AddedItemLvl.ToString();
        }

        private void SetupRewards()
        {
            // Scroll and slots are reset before the null check, so an empty reward still clears
            // the previous list.
            ResetScrollPosition();
            ResetSlots();
            
            if (_config == null || _reward == null)
            {
                return;
            }

            // Currencies are included in the list, but only GearItem entries get a slot; GetSlot
            // receives the list index, and since the pool was just emptied and never holds more
            // entries than that index, each call instantiates a new slot.
            var items = _reward.GetAllItemsIncludingCurrencies();
            for (int i = 0, count = items.Count; i < count; i++)
            {
                var item = items[i] as GearItem;
                if (item == null)
                {
                    continue;
                }
        
                var behaviour = GetSlot(i);
                if (behaviour != null)
                {
                    behaviour.Setup(item);
                }
            }
        }

        private void ResetSlots()
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for (int i = _spawnedSlots.Count - 1; i >= 0; i--)
            {
                Destroy(_spawnedSlots[i].gameObject);
                _spawnedSlots.RemoveAt(i);
            }

            _spawnedSlots.Clear();
        }

        private QLRewardPopupSlot GetSlot(int i)
        {
            if (i < _spawnedSlots.Count && _spawnedSlots[i] != null)
            {
                _spawnedSlots[i].gameObject.SetActive(true);
                return _spawnedSlots[i];
            }
            
            var rectTransform = Instantiate(_rewardSlotPrefab);
            // worldPositionStays false keeps the prefab's local position, scale and anchors under
            // the container.
            rectTransform.SetParent(_rewardsContainer, false);
            var behaviour = rectTransform.GetComponent<QLRewardPopupSlot>();
            
            if (behaviour == null)
            {
                Destroy(rectTransform);
                Log.Message(MessageType.Error, "Spawned slot doesnt have `QLRewardPopupSlot` component!");
                return null;
            }
            
            _spawnedSlots.Add(behaviour);
            return behaviour;
        }

        private void ResetScrollPosition()
        {
            // Only the vertical axis is reset; in a Unity ScrollRect a normalized y of 0 is the
            // bottom of the content.
            var pos = _scrollRect.normalizedPosition;
            pos.y = 0;
            _scrollRect.normalizedPosition = pos;
        }
    }
}
