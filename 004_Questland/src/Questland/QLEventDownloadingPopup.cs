/*
 * Popup that shows graphics for the current event, loaded from an asset bundle. ShowGraphics hides
 * the canvas group, starts an asynchronous bundle load and runs the base enable logic at once.
 * When the load completes, it places the graphic under _bundleParent and fades it in. Every
 * failure path inside this method invokes the caller's callback, so the caller is not left
 * waiting.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using UnityEngine;

namespace Questland
{
    public class QLEventDownloadingPopup : GenericPopupBehaviour
    {
        #region Private fields

        [SerializeField] private Transform _bundleParent;
        [SerializeField] private CanvasGroup _canvasGroup;

        /// <summary>
        /// Holds the graphic from the latest load, so a repeated ShowGraphics call replaces it
        /// instead of stacking copies.
        /// </summary>
        private GameObject _spawnedGameObject;
        #endregion

        #region Constructor

        public QLEventDownloadingPopup() { }
        #endregion

        #region Methods
        
        public void ShowGraphics(Action graphicsShown)
        {
            // The popup stays invisible until the fade-in tween raises the alpha.
            _canvasGroup.alpha = 0f;
            var currentEvent = GameMaster.World.EventNew;
            if (currentEvent == null)
            {
                GLog.Warning("Cannot show event downloading popup - no event is active");
                graphicsShown();
                return;
            }

            var bundleInfo = currentEvent.GetPopupBundleInfo();
            if (bundleInfo == null)
            {
                GLog.Warning("Event popup bundle info is null");
                graphicsShown();
                return;
            }
            
            ResourceLoader.LoadGameObjectFromBundle(bundleInfo, popupGraphic =>
            {
                // The load completes later, and the popup may have been destroyed by then. In that
                // case the callback still fires and nothing is spawned.
                if (this == null || this.Destroyed() || transform == null || gameObject == null)
                {
                    graphicsShown();
                    return;
                }
                
                if (popupGraphic == null)
                {
                    GLog.Warning("Loaded popup graphics is null");
                    graphicsShown();
                    return;
                }
                
                if (_spawnedGameObject != null)
                {
                    Destroy(_spawnedGameObject);
                    _spawnedGameObject = null;
                }
                // The clone is instantiated with worldPositionStays true, so the next three lines
                // reset its local scale, position and rotation to fit the parent.
                _spawnedGameObject = Instantiate(popupGraphic, _bundleParent, true);
                
                if (_spawnedGameObject == null)
                {
                    GLog.Warning("Instantiated popup graphics is null");
                    graphicsShown();
                    return;
                }
                _spawnedGameObject.transform.localScale = Vector3.one;
                _spawnedGameObject.transform.localPosition = Vector3.zero;
                _spawnedGameObject.transform.localEulerAngles = Vector3.zero;
                // Fades from 0 to 1 over 0.15 s in unscaled time, so it also runs while the game
                // is paused. graphicsShown is deferred by one more frame after the fade finishes.
                var tween = new TweenCanvasGroupAlpha(_canvasGroup, 0f, 1f)
                {
                    Time = 0.15f,
                    UnscaledTime = true,
                    OnFinish = () => GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
                    {
                        graphicsShown();
                    }, this))
                };
                tween.Play();
            });
            
            // Runs right after the load starts, before any graphics arrive.
            base.CustomOnEnable();
        }
        
        protected override void CustomOnDisable()
        {
            base.CustomOnDisable();
            // Resetting the alpha here means the next ShowGraphics starts fully transparent.
            _canvasGroup.alpha = 0f;
        }
        
        public void Close()
        {
            CloseSelf();
        }
        #endregion
    }
}
