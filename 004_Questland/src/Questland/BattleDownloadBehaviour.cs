/*
 * Drives the loading screen shown before a battle. It mirrors the resource downloader's progress
 * into a bar, a percentage label and an activity label, and it controls when the battle may start.
 * ShowDownloadStatus either subscribes to the downloader's count and progress delegates or, when
 * nothing is pending, calls its callback at once. When the remaining count reaches zero, the
 * delegates are removed and the callback runs two frames later. CallWhenReadyToStart runs the
 * start action if IsReadyToStartBattle allows it and queues it otherwise; on start it hides the
 * download container and fades the background out. Subclasses override the readiness check and the
 * visual steps.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class BattleDownloadBehaviour : ExtendedMonoBehaviour
    {
        #region SerializeFields

        [SerializeField]
        GameObject _downloadContainer;
        [SerializeField]
        QLProgressBar _downloadProgress;
        [SerializeField]
        TextMeshProUGUI _downloadPct;
        [SerializeField]
        CanvasGroup _fadeOutHelper;
        [SerializeField]
        TextMeshProUGUI _activityLabel;
        [SerializeField]
        TextMeshProUGUI _labelLoading;

        #endregion

        #region Fields

        /// <summary>
        /// Actions queued by CallWhenReadyToStart while not ready; the next ready call runs them
        /// once and then clears them.
        /// </summary>
        protected Action OnReadyToStartBattle;
        /// <summary>
        /// Callback passed to ShowDownloadStatus, held until the remaining download count reaches
        /// zero; ScreenClosing clears it.
        /// </summary>
        Action _onDowloadFinished;

        /// <summary>
        /// Starts true so a screen with no active download counts as finished; AddDownloadDelegates
        /// sets it false and a zero count sets it back.
        /// </summary>
        protected bool IsDownloadingFinished = true;

        #endregion

        #region MonoBehaviour methods

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();

            if (_downloadContainer != null)
                _downloadContainer.SetActive(true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Each enable resets the bar and labels to 0% and makes the fade overlay opaque.
            DownloadProgress(0f);
            Show();
        }

        protected override void UpdateLocalization()
        {
            if (_labelLoading != null)
                _labelLoading.text = Lexicon.Get(LexiconTags.I_LOADING_PANEL_LOADING);

            base.UpdateLocalization();
        }

        protected override void OnDisable()
        {
            if (enabled)
            {
                // Unsubscribes from the downloader and cancels this object's tweens and delayed
                // jobs, including the two-frame completion job.
                RemoveDownloadDelegates();

                TweensManager.RemoveAllAnimationsByCreator(this);
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            }

            base.OnDisable();
        }

        #endregion

        #region Required init methods

        public virtual void Show()
        {
            // Without a fade overlay assigned there is nothing to show.
            if (_fadeOutHelper == null)
                return;

            _fadeOutHelper.gameObject.SetActive(true);
            _fadeOutHelper.alpha = 1f;
        }

        public void Setup()
        {
            if (_downloadContainer != null)
                _downloadContainer.SetActive(true);
        }

        #endregion

        #region Download related

        protected virtual void AddDownloadDelegates()
        {
            GameMaster.Resources.DownloadsLeftDelegate += DownloadItemsCountLeft;
            GameMaster.Resources.TotalProgressDelegate += DownloadProgress;
            // Starts the downloader's progress measurement and resets the display to 0%.
            GameMaster.Resources.StartMeasureProgress();
            DownloadProgress(0f);

            IsDownloadingFinished = false;
        }

        public virtual void ShowDownloadStatus(Action onDowloadFinished = null)
        {
            // A count above zero means work is pending; otherwise the bar is hidden and the
            // callback runs synchronously, before this method returns.
            if (GameMaster.Resources.GetAllCount() > 0)
            {
                _onDowloadFinished = onDowloadFinished;
                AddDownloadDelegates();
            }
            else
            {
                if (_downloadProgress != null)
                    _downloadProgress.gameObject.Deactivate();

                _onDowloadFinished = null;
                onDowloadFinished?.Invoke();
            }
        }

        /// <summary>
        /// Detaches from the downloader and drops the pending callback, so a later completion
        /// invokes nothing here.
        /// </summary>
        public void ScreenClosing()
        {
            RemoveDownloadDelegates();
            _onDowloadFinished = null;
        }

        void RemoveDownloadDelegates()
        {
            GameMaster.Resources.DownloadsLeftDelegate -= DownloadItemsCountLeft;
            GameMaster.Resources.TotalProgressDelegate -= DownloadProgress;
        }

        /// <summary>
        /// Called with 0 on reset, 1 on completion and by TotalProgressDelegate in between; e.g.
        /// 0.375 sends 37.5 to StringFormatter.Round with one decimal, then appends "%".
        /// </summary>
        protected virtual void DownloadProgress(float progress)
        {
            // Unity's overloaded == makes this true for a destroyed component still referenced by
            // the downloader's delegate.
            if (this == null || this.Destroyed())
                return;

            if (_downloadProgress != null)
            {
                _downloadProgress.gameObject.Activate();
                _downloadProgress.Value = progress;
            }

            if (_downloadPct != null)
            {
                _downloadPct.gameObject.Activate();
                _downloadPct.text = StringFormatter.Round(progress * 100f, 1) + "%";
            }

            if (_activityLabel != null)
            {
                _activityLabel.gameObject.Activate();
                _activityLabel.text = Lexicon.Get(GameMaster.Resources.IsDownloading() ?
                    LexiconTags.I_MENU_DOWNLOAD :
                    LexiconTags.I_LOADING_PANEL_LOADING);
            }
        }

        /// <summary>
        /// Ignores every count except zero. At zero it forces 100%, unsubscribes at once, and
        /// leaves the rest to a job two frames later that OnDisable can cancel through the creator.
        /// The callback is cleared after it is invoked, so it runs at most once.
        /// </summary>
        protected virtual void DownloadItemsCountLeft(int count)
        {
            if (count != 0)
                return;

            IsDownloadingFinished = true;

            DownloadProgress(1f);

            RemoveDownloadDelegates();

            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
            {
                if (_downloadProgress != null)
                    _downloadProgress.gameObject.Deactivate();

                RemoveDownloadDelegates();

                _onDowloadFinished?.Invoke();
                _onDowloadFinished = null;
            }, this));
        }

        #endregion

        #region Animations

        /// <summary>
        /// Fades the overlay from opaque to transparent over 2 seconds with UnscaledTime set. At
        /// the end it deactivates the overlay, unless the overlay was destroyed meanwhile.
        /// </summary>
        protected virtual void AnimateHideBackground()
        {
            _fadeOutHelper.gameObject.Activate();
            _fadeOutHelper.alpha = 1f;

            new TweenCanvasGroupAlpha(_fadeOutHelper, 1f, 0f)
            {
                Time = 2f,
                UnscaledTime = true,
                OnFinish = () =>
                {
                    if (_fadeOutHelper == null || _fadeOutHelper.Destroyed())
                        return;

                    _fadeOutHelper.gameObject.Deactivate();
                },
                Creator = this
            }.Play();
        }

        public virtual void AnimateShowBackground(Action onFinish)
        {
            // Cancels this object's running tweens first, so an unfinished hide fade cannot fight
            // the show fade.
            TweensManager.RemoveAllAnimationsByCreator(this);

            _fadeOutHelper.gameObject.Activate();
            _fadeOutHelper.alpha = 0f;
            new TweenCanvasGroupAlpha(_fadeOutHelper, 0f, 1f)
            {
                Time = 2f,
                UnscaledTime = true,
                Creator = this,
                OnFinish = onFinish
            }.Play();
        }

        #endregion

        #region Ready to start battle related

        /// <summary>
        /// The base class is always ready; subclasses override this to wait for their own
        /// conditions.
        /// </summary>
        protected virtual bool IsReadyToStartBattle()
        {
            return true;
        }

        /// <summary>
        /// When ready, the given action runs first, then any queued actions once, then
        /// OnBattleStarted. When not ready, a non-null action is appended to the queue and a null
        /// one is dropped.
        /// </summary>
        public virtual void CallWhenReadyToStart(Action onReadyAction)
        {
            if (IsReadyToStartBattle())
            {
                onReadyAction?.Invoke();

                if (OnReadyToStartBattle != null)
                {
                    OnReadyToStartBattle();
                    OnReadyToStartBattle = null;
                }

                OnBattleStarted();
            }
            else if (onReadyAction != null)
            {
                OnReadyToStartBattle += onReadyAction;
            }
        }

        /// <summary>
        /// Hides the download container now and schedules the background fade two frames later;
        /// OnDisable cancels it if the object is disabled first.
        /// </summary>
        protected virtual void OnBattleStarted()
        {
            if (_downloadContainer != null)
                _downloadContainer.SetActive(false);

            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, AnimateHideBackground, this));
        }

        #endregion
    }
}
