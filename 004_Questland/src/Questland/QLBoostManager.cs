/*
 * Drives a boost highlight around an item: a glowing frame tinted by item quality, a
 * level-specific animation prefab loaded asynchronously, and a lights particle effect that replays
 * on a timer. Setup is the entry point: it records the depth, removes everything for an unknown
 * quality or level 0, and otherwise clamps the level and fetches its config before starting a load
 * only when no instance or matching pending load exists. The load callback instantiates the
 * prefab, caches its renderers, and applies sorting depth and colors. Update then replays the
 * lights at the level's LoopTime interval.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland {
    public class QLBoostManager : MonoBehaviour {
        private const float MIN_LIGTHS_LOOP_TIME = 3.0f;
        private const float MAX_LIGHTS_LOOP_TIME = 20.0f;
        /// <summary>
        /// Highest level with its own loop speed; LoopTime and Setup clamp higher levels to this.
        /// </summary>
        private const int ANIMATION_MAX_LEVEL    = 7;

        [SerializeField] private ParticleSystem _lightsParticleSystem;
        [SerializeField] private GameObject _glowingFrame;
        [SerializeField] private UUITextMeshProColorPalette _colorPalette;
        [SerializeField] private List<Renderer> _staticRenderers;

        [Header("Things to colorize")]
        [SerializeField] private UnityEngine.UI.Graphic _frameTop;
        [SerializeField] private UnityEngine.UI.Graphic _frameBottom;
        [SerializeField] private ParticleSystem[]       _particleLightnings;

        private QLBigBoostComponent _boostComponent;
        private BigBoostConfig _boostConfig;

        private GearItem.ItemQuality _currentQuality;

        /// <summary>
        /// Authored sorting orders of _staticRenderers, captured on the first SetDepth call so
        /// later calls offset from the original values instead of stacking.
        /// </summary>
        private List<int> _staticRenderersDepths;

        private          float                             _currentTime;
        /// <summary>
        /// Maps each renderer of the loaded animation to its authored sorting order, which SetDepth
        /// uses as the base for the offset.
        /// </summary>
        private readonly Dictionary<Renderer, int>         _particleRenders = new Dictionary<Renderer, int>();
        private          GameObject                        _currentAnimation;
        /// <summary>
        /// Level of the load in flight, or 0 when none is pending; Setup uses it to avoid
        /// requesting the same level twice.
        /// </summary>
        private          int                               _loadingBoostLevel;
        private          int                               _currentBoostLevel;
        private          int                               _depth;

        /// <summary>
        /// Seconds between replays of the lights effect, falling linearly from 20 at level 1 toward
        /// 3 at level 7. For level 7, percent is 7/7 = 1, giving 20 - 17 * 1 = 3; for level 1, 20 -
        /// 17/7 gives about 17.57. Level 0 returns 0 and means no boost.
        /// </summary>
        public float LoopTime {
            get {
                if (_currentBoostLevel == 0) {
                    return 0.0f;
                }
                
                var clampedLevel = Mathf.Clamp(_currentBoostLevel, 1, ANIMATION_MAX_LEVEL);
                var percent      = clampedLevel / (float) ANIMATION_MAX_LEVEL;
                return MAX_LIGHTS_LOOP_TIME - (MAX_LIGHTS_LOOP_TIME - MIN_LIGTHS_LOOP_TIME) * percent;
            }
        }

        /// <summary>
        /// With no boost, the lights are stopped and hidden once, and the activeSelf check keeps
        /// this from repeating every frame.
        /// </summary>
        private void Update() {
            if (_currentBoostLevel == 0) {
                if (_lightsParticleSystem.gameObject.activeSelf) {
                    _lightsParticleSystem.Stop(true);
                    _lightsParticleSystem.gameObject.SetActive(false);
                }
                return;
            }

            // The timer starts at 0, so the first replay comes one full LoopTime after the boost
            // appears.
            _currentTime += Time.deltaTime;
            if (_currentTime >= LoopTime) {
                _currentTime = 0.0f;
                if (!_lightsParticleSystem.gameObject.activeSelf) {
                    _lightsParticleSystem.gameObject.SetActive(true);
                }

                _lightsParticleSystem.Play(true);
            }

            // Reapplies colors every frame in the editor so edits to the config show without
            // reloading; builds only color on load.
            if (Application.isEditor) {
                UpdateColors();
            }
        }

        /// <summary>
        /// Clears the boost entirely; setting the level to 0 makes Update hide the lights on the
        /// next frame.
        /// </summary>
        private void RemoveCurrentAnimation() {
            UnloadAnimation();
            _glowingFrame.Deactivate();
            _currentBoostLevel = 0;
        }

        /// <summary>
        /// Does nothing when no instance exists. It drops the cached renderers, component and
        /// config together so UpdateColors and SetDepth stop touching the destroyed object.
        /// </summary>
        private void UnloadAnimation() {
            if (_currentAnimation == null) {
                return;
            }

            _particleRenders.Clear();
            Destroy(_currentAnimation);
            _currentAnimation = null;
            _boostComponent   = null;
            _boostConfig      = null;
        }

        /// <summary>
        /// Rebuilds the renderer cache for a new instance, starting from empty so renderers of a
        /// previous instance are not kept.
        /// </summary>
        private void GetParticles(GameObject objectWithParticles) {
            _particleRenders.Clear();

            if (objectWithParticles == null) {
                return;
            }

            // Passing true includes renderers on inactive children, so they also receive the depth
            // offset.
            var rendered = objectWithParticles.GetComponentsInChildren<Renderer>(true);
            if (rendered == null) {
                return;
            }

            for (var i = 0; i < rendered.Length; i++) {
                var child = rendered[i];

                _particleRenders[child] = child.sortingOrder;
            }
        }

        /// <summary>
        /// Sets each cached renderer's sortingOrder to its authored order plus depth and returns
        /// the largest order it set, or 0 if none is larger. With authored orders 2 and 5 and depth
        /// 100, it sets 102 and 105 and returns 105.
        /// </summary>
        public int SetDepth(int depth) {
            _depth = depth;

            // The snapshot is taken only once, so it must run before anything else changes these
            // renderers' sorting orders.
            if (_staticRenderersDepths == null) {
                _staticRenderersDepths = new List<int>();
                for (var i = 0; i < _staticRenderers.Count; i++) {
                    _staticRenderersDepths.Add(_staticRenderers[i].sortingOrder);
                }
            }
            
            var maxDepth = 0;

            for (int i = 0; i < _staticRenderers.Count; i++) {
                var newDepth = _staticRenderersDepths[i] + _depth;
                _staticRenderers[i].sortingOrder = newDepth;
                maxDepth = Mathf.Max(maxDepth, newDepth);
            }

            if (_particleRenders == null) {
                return maxDepth;
            }

            foreach (var particleRender in _particleRenders.Each()) {
                var newDepth = particleRender.Value + _depth;
                particleRender.Key.sortingOrder = newDepth;
                maxDepth             = Mathf.Max(maxDepth, newDepth);
            }

            return maxDepth;
        }

        /// <summary>
        /// The depth is stored before anything else because the asynchronous load callback applies
        /// _depth, so it uses the latest value even if Setup is called again while loading.
        /// </summary>
        public void Setup(GearItem.ItemQuality itemQuality, int boostLevel, int depth) {
            _depth = depth;

            if (itemQuality == GearItem.ItemQuality.Unknown || boostLevel == 0) {
                RemoveCurrentAnimation();
                return;
            }

            // The frame and the quality color are applied even when the config lookup below fails,
            // which then leaves the frame without an animation.
            _glowingFrame.Activate();
            _colorPalette.ColorIndex = GearItem.GetQualityColorIndex(itemQuality);
            _colorPalette.updateColor();

            _currentQuality = itemQuality;

            // A level such as 12 becomes 7, and levels change only when the clamped value differs,
            // so levels 7 and 12 share one instance.
            var newBoostLevel = Mathf.Clamp(boostLevel, 1, ANIMATION_MAX_LEVEL);

            if (_currentBoostLevel != newBoostLevel) {
                UnloadAnimation();
            }

            _currentBoostLevel = newBoostLevel;

            // Configs are indexed from 0, so level 1 reads entry 0.
            _boostConfig = GetConfig(boostLevel - 1);

            if (_boostConfig == null) {
                return;
            }

            // An instance of the right level already exists, or a load for this level is still
            // pending, so only the sorting depth needs refreshing.
            if (_currentAnimation != null || _loadingBoostLevel == _currentBoostLevel) {
                SetDepth(depth);
                return;
            }

            // The level is captured locally so the callback can compare it against the current
            // level when the load completes.
            var loadBoostLevel = _currentBoostLevel;
            _loadingBoostLevel = _currentBoostLevel;
            ResourceLoader.LoadBigBoostAnimation(_currentBoostLevel, prefab => {
                if (prefab == null) {
                    _loadingBoostLevel = 0;
                    return;
                }

                // Discards the result if the component was destroyed, the boost was removed, or
                // Setup switched to another level while loading; a later matching Setup starts a
                // fresh load because the pending marker is cleared.
                if (this == null || gameObject == null || gameObject.Destroyed() || CurrentBoostLevel() == 0 || CurrentBoostLevel() != loadBoostLevel) {
                    _loadingBoostLevel = 0;
                    return;
                }

                // Instantiated under this transform with worldPositionStays false, so it keeps the
                // prefab's local layout.
                _currentAnimation = Instantiate(prefab, transform, false);

                _boostComponent = _currentAnimation.GetComponent<QLBigBoostComponent>();

                GetParticles(_currentAnimation);

                // Applies the most recent depth stored by Setup, not the depth passed to the call
                // that started the load.
                SetDepth(_depth);

                UpdateColors();
                _loadingBoostLevel = 0;
            });
        }

        private int CurrentBoostLevel() {
            return _currentBoostLevel;
        }

        /// <summary>
        /// Returns null and logs a warning when the settings are missing or the index is past the
        /// end of the list; Setup then skips the animation.
        /// </summary>
        private BigBoostConfig GetConfig(int level) {
            var settings = InitialAssetsPreloader.BigBoostSettings;
            if (settings == null || level >= settings.Configs.Count) {
                Log.Message(MessageType.Warning, $"Missing config for big boost with level: {level}");
                return null;
            }

            return settings.Configs[level];
        }

        /// <summary>
        /// Runs only when both an instance and a config are present, so it does nothing while a
        /// load is pending.
        /// </summary>
        private void UpdateColors() {
            if (_boostComponent == null || _boostConfig == null) {
                return;
            }

            // The color set is chosen at the position of the current quality in the config's
            // quality list; the two lists are read as parallel.
            var index  = _boostConfig.Qualities.IndexOf(_currentQuality);
            var colors = _boostConfig.Colors[index];

            _frameBottom.color = colors.FrameBottom;
            _frameTop.color    = colors.FrameTop;
            for (var i = 0; i < _particleLightnings.Length; i++) {
                // ParticleSystem.MainModule is a struct handle, so setting startColor on this
                // local copy still changes the particle system.
                var lighting = _particleLightnings[i].main;
                lighting.startColor = colors.FrameLightning;
            }

            var energyParticles = _boostComponent.GetEnergyBall().main;
            energyParticles.startColor = colors.ParticleEnergy;

            var lightingParticles = _boostComponent.GetLightning().main;
            lightingParticles.startColor = colors.ParticleLighting;
        }
    }
}
