/*
 * Steps through a looping series of comic pages on tap. Each accepted tap fades the shown page out
 * and the next one in, using unscaled-time tweens tagged with this behaviour as creator so they
 * can all be cancelled together. A tap cooldown drops rapid taps, and the texture one page ahead
 * is preloaded each time the index moves.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class IntroComicsBehaviour : MonoBehaviour
    {
        [SerializeField] private CanvasGroup[] _pages;
        [SerializeField] private IntroComicsSettings _settings;
        [SerializeField] private CanvasGroup _mainCanvas;
        [SerializeField] private StreamingAssetsTexture[] _textures;
        [SerializeField] private GameObject _tapInfo;

        private double _nextTapTimestamp;
        private int _currentPageIndex;

        /// <summary>
        /// Cancels pending jobs and tweens owned by this object so no OnFinish callback touches
        /// pages after the component is disabled.
        /// </summary>
        private void OnDisable()
        {
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            TweensManager.RemoveAllAnimationsByCreator(this);
        }
        
        public void NextPage()
        {
            // Taps that arrive before the cooldown ends are ignored entirely, including the tween
            // removal below.
            if (Timer.Timestamp() < _nextTapTimestamp)
                return;
            
            _nextTapTimestamp = Timer.Timestamp() + _settings.NextPageTapDelay;
            
            // Fades still running from the previous tap are removed before new ones are created.
            TweensManager.RemoveAllAnimationsByCreator(this);
            _tapInfo.Deactivate();
            
            // Show first page
            if (_currentPageIndex < 0)
            {
                _currentPageIndex = 0;
                Animate(_pages[_currentPageIndex], true, _settings.AnimFadeInDuration, 0);
                IncrementPageIndex();
            }
            // Hide -> Show
            else
            {
                // Hide
                CanvasGroup current = _pages[_currentPageIndex];
                IncrementPageIndex();
                
                // Show
                CanvasGroup next = _pages[_currentPageIndex];

                Animate(current, false, _settings.AnimFadeOutDuration, 0);
                // Wrapping back to page 0 adds LastPageDelay. With 3 pages, leaving index 2 sets
                // the index to 0, so the fade-in waits FadeOutFadeInDelay + LastPageDelay.
                float delay = _settings.FadeOutFadeInDelay +
                              (_currentPageIndex == 0 ? _settings.LastPageDelay : 0f);
                Animate(next, true, _settings.AnimFadeInDuration, delay);
            }
        }

        private void IncrementPageIndex()
        {
            if (++_currentPageIndex >= _pages.Length)
                _currentPageIndex = 0;
            
            // Preloads the page after the new current one, also wrapping. With 3 pages and current
            // index 2, page 0 is preloaded.
            int preloadIndex = _currentPageIndex + 1;
            if (preloadIndex >= _pages.Length) 
                preloadIndex = 0;
            
            _textures[preloadIndex].Preload();   
        }
        
        private void Animate(CanvasGroup canvasGroup, bool enable, float duration, float delay)
        {
            if(enable)
                canvasGroup.gameObject.Activate();
            
            new TweenCanvasGroupAlpha(canvasGroup, enable ? 0f : 1f, enable ? 1f : 0f)
            {
                Delay = delay,
                Time = duration,
                UnscaledTime = true,
                Creator = this,

                OnFinish = () =>
                {
                    // A faded-out page is deactivated only after its fade ends.
                    canvasGroup.gameObject.ChangeActive(enable);

                    if (enable == false)
                    {
                        // Delete unused textures for lower end devices
                        if (Device.GetMemoryEfficiency() != Device.MemoryEfficiency.High)
                            ResourceLoader.Clean();
                    }
                }
            }.Play();
        }

        private void FadeInMainCanvas()
        {
            new TweenCanvasGroupAlpha(_mainCanvas, 0f, 1f)
            {
                Time = _settings.AnimFadeInDuration,
                UnscaledTime = true, 
                Creator = this
            }.Play();
            
            _textures[1].Preload();
        }
    }
}
