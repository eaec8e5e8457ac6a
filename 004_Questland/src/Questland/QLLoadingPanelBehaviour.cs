/*
 * Runs the startup loading screen, from first enable until the game screen is shown. OnEnable
 * resets state and calls ConnectToServer, which leads through region choice, device connection,
 * the static-data check and the privacy-policy prompt to DownloadAssets. That call fetches the
 * asset list, may ask before a large download, then downloads and installs packs before
 * PrepareHero loads or creates the user. Pack-download callbacks only store the newest progress
 * closure under a lock, and Update applies it on the main thread. Proceed reschedules itself every
 * 5 frames until the hero, the initialization coroutine, the preloads and the warm-up are all
 * ready.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.FlowProfiler;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using Tornelia.Stone.Threading;
using TMPro;

namespace Questland
{
    public class QLLoadingPanelBehaviour : GenericPanel
    {
        #region Parameters

        [SerializeField] private TextMeshProUGUI _infoLabel;
        [SerializeField] private TextMeshProUGUI _bytesLabel;
        [SerializeField] private QLProgressBar _progressBar;
        [SerializeField] private TextMeshProUGUI _loadingLabel;
        [SerializeField] private TextMeshProUGUI _downloadingLabel;
        [SerializeField] private TextMeshProUGUI _version;
        [SerializeField] private GameObject _progress;
        [SerializeField] private GameObject _regionSelector;
        [SerializeField] private TextMeshProUGUI _supportButtonText;
        [SerializeField] private GameObject _skipButton;

        /// <summary>
        /// When set, ConnectToServer always shows the region selector, and ConfirmRegionSelection
        /// reloads server regions before storing a different choice; OnDisable clears it.
        /// </summary>
        public static bool IsSwitchingRegions;

        #endregion
        #region Constants

        private const string INSTALLING_TEXT = "I_PROGRESS_INSTALLING";
        private const string SEND_SUPPORT_TEXT = "B_CONTACT_DEVELOPER";

        private const string BYTES_FORMAT = "{0} / {1}";
        private const string PCT_FORMAT = "{0}%";

        #endregion

        /// <summary>
        /// Set by SetToInstallation; once true, UpdateDownloadingProgress ignores further download
        /// progress so the bar shows only installation progress.
        /// </summary>
        private bool _isInInstallationMode;

        /// <summary>
        /// Run in list order by InitializationCoroutine, one action per frame; the warm-up gets
        /// true for its last argument only on high-memory devices.
        /// </summary>
        private readonly List<Action> _actionsToBeDoneBeforeProceed = new List<Action>()
            {PoolsInitializer.InitializeAllPools, GameMaster.AddLegalPackageInstallers, () => { GameMaster.IsPlaying = true; },
                () => GameMaster.AssetsWarmUp.StartWarmUp(GameMaster.Flags.PopupsToWarmUp, GameMaster.Flags.GameScreensToWarmUp,
                    Device.GetMemoryEfficiency() == Device.MemoryEfficiency.High)};

        private bool _isHeroPrepared;
        private Action _installationProgressAction;
        private Action _downloadingProgressAction;
        /// <summary>
        /// Starts at -1 so the first progress update, in phase 0, counts as a new phase and sets
        /// the phase label.
        /// </summary>
        private int _currentDownloadingPhase = -1;

        #region Downloading phases

        /// <summary>
        /// Each lock guards one pending progress closure, written by a download callback and read
        /// by Update.
        /// </summary>
        private readonly object _installationProgressSync = new object();
        private readonly object _downloadingProgressSync = new object();

        /// <summary>
        /// Share of all pack bytes in each phase; the cumulative boundaries are 0.25, 0.60 and 1.0
        /// of overall progress.
        /// </summary>
        private readonly DownloadingPhase[] _downloadingPhasesThree =
        {
            new DownloadingPhase()
            {
                Name = "I_DOWNLOADING_PHASE_1",
                AllPacksPercentage = 0.25f
            },
            new DownloadingPhase()
            {
                Name = "I_DOWNLOADING_PHASE_2",
                AllPacksPercentage = 0.35f
            },
            new DownloadingPhase()
            {
                Name = "I_DOWNLOADING_PHASE_3",
                AllPacksPercentage = 0.40f
            }
        };

        private readonly DownloadingPhase[] _downloadingPhasesOne =
        {
            new DownloadingPhase()
            {
                Name = "I_PROGRESS_DOWNLOADING",
                AllPacksPercentage = 1.0f
            }
        };

        #endregion

        #region Initialisations

        /// <summary>
        /// Spreads the initialization actions across frames, then sets _isInitialized, which
        /// Proceed waits for, and clears the coroutine handle.
        /// </summary>
        private IEnumerator InitializationCoroutine()
        {
            _isInitializing = true;

            for (var i = 0; i < _actionsToBeDoneBeforeProceed.Count; ++i)
            {
                var action = _actionsToBeDoneBeforeProceed[i];
                action.Invoke();

                yield return null;
            }

            yield return null;

            _isInitialized = true;
            _isInitializing = false;
            _intializationCoroutine = null;
        }

        #endregion

        /// <summary>
        /// Downloads of 50 MiB or less skip the confirmation popup.
        /// </summary>
        private const long MIN_DOWNLOAD_BYTES_TO_SHOW_POPUP = 52428800; // 50 * 1024 * 1024

        private const float SHOW_SPECIAL_OFFER_DELAY = 0.2f;

        #region Core

        private void Start()
        {
            Audio.PlaySplashScreen();
        }

        protected override void OnEnable()
        {
            // Reset so a re-enabled panel runs initialization and hero preparation again.
            _isInitialized = false;
            _isInitializing = false;
            GameMaster.IsPlaying = false;

            Flows.GetStartupProfiler().Start();
            HTTPProtocol.ClearDelayedRequests();
            _isHeroPrepared = false;
            // The screen is kept awake during loading; OnDisable restores the system setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            GameMaster.Events.Unblock();

            ErrorLogger.ClearLoggedErrors();
            GameplaySettings.TemporaryRegion = RegionType.Unknown;

            base.OnEnable();
            _infoLabel.text = string.Empty;

            UpdateVersion();
            SetDownloadObjects(false);
            // A negative value hides the percent and byte labels, because both are shown only for
            // positive progress.
            UpdateProgress(-1f);

            ConnectToServer();
        }

        public override BatterySavingMode GetBatterySavingMode()
        {
            return BatterySavingMode.None;
        }

        private void UpdateVersion()
        {
            _version.text = GameMaster.GetVersionWithRegion();
        }

        private void SetDownloadObjects(bool isDownloading)
        {
            // Guard needed because this runs from asynchronous download callbacks that can arrive
            // after the panel is destroyed.
            if (this == null || Destroyed())
            {
                return;
            }

            _progress.ChangeActive(isDownloading);
            _downloadingLabel.gameObject.ChangeActive(isDownloading);
            _loadingLabel.gameObject.ChangeActive(!isDownloading);
        }

        protected override void OnDisable()
        {
            IsSwitchingRegions = false;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            StopInitializationCoroutine();

            // Without a GameMaster instance, delegate, job and tween cleanup and base.OnDisable
            // are skipped.
            if (GameMaster.IsInstanceCreated() == false)
            {
                return;
            }

            if (enabled)
            {
                RemoveDelegates();

                // Cancels jobs registered with this panel as creator, such as the delayed
                // DownloadAssets and the 5-frame Proceed retries, so none runs on a disabled
                // panel.
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);
                TweensManager.RemoveAllAnimationsByCreator(this);

                _progressBar.Value = 0f;
            }

            base.OnDisable();
        }

        #endregion

        #region Connecting to server

        private void ConnectToServer()
        {
            Flows.GetStartupProfiler().SetMilestone("connect_to_server");

            if (IsSwitchingRegions)
            {
                ShowRegionSelector(true);
                return;
            }

            // A stored device token with no region selects the Veterans region, so such devices go
            // straight to ConnectDevice.
            if (GameplaySettings.Region.Get() == RegionType.Unknown && GameplaySettings.DeviceToken.Exists())
            {
                Log.Message(MessageType.Info, "setting veterans region, device token exists");
                GameplaySettings.Region.Set(RegionType.Veterans);
            }

            // The selector appears when the region is still unknown or no device token exists,
            // even if a region was chosen before.
            if (GameplaySettings.Region.Get() == RegionType.Unknown || GameplaySettings.DeviceToken.Exists() == false)
            {
                ShowRegionSelector(true);
            }
            else
            {
                ConnectDevice();
            }
        }

        private void ShowRegionSelector(bool show)
        {
            _regionSelector.ChangeActive(show);
        }

        public void ConfirmRegionSelection()
        {
            // TemporaryRegion is reset to Unknown in OnEnable, so the player must pick an area
            // before confirming.
            if (GameplaySettings.TemporaryRegion == RegionType.Unknown)
            {
                AlertManager.Instance.ShowUntranslatedAlert("PLEASE CHOOSE YOUR AREA");
                return;
            }

            // When switching to a different region, the server region list is reloaded first; the
            // new region is saved only if the reload succeeds, otherwise the error is shown and
            // the old region stays, and the flow continues either way.
            if (IsSwitchingRegions && GameplaySettings.Region.Get() != GameplaySettings.TemporaryRegion)
            {
                string error;

                if (ServerRegions.Reload(GameplaySettings.TemporaryRegion, out error))
                {
                    GameplaySettings.Region.Set(GameplaySettings.TemporaryRegion);
                }
                else
                {
                    GLog.Error(error);
                    AlertManager.Instance.ShowUntranslatedAlert(error);
                }

                ContinueAfterRegionSelection();
                return;
            }

            GameplaySettings.Region.Set(GameplaySettings.TemporaryRegion);
            ContinueAfterRegionSelection();
        }

        private void ContinueAfterRegionSelection()
        {
            ShowRegionSelector(false);
            ConnectDevice();
        }

        private void ConnectDevice()
        {
            GameMaster.Analytics.Initialize();

            UpdateVersion();

            // A user who already has a hero and a token skips the device request; otherwise only a
            // successful UserConnectDeviceRequest response continues to AfterDeviceConnected.
            if (GameplaySettings.HeroCreated.Get() && GameplaySettings.DeviceToken.Exists())
            {
                AfterDeviceConnected();
            }
            else
            {
                Flows.GetStartupProfiler().SetMilestone("connect_device");

                GameMaster.Network.SendRequest(new UserConnectDeviceRequest(Device.ID, GameMaster.Analytics.UserSource(), null),
                    (UserConnectDeviceRequest request) =>
                    {
                        if (request.IsSucces())
                        {
                            AfterDeviceConnected();
                            return;
                        }
                    }, false, true);
            }
        }

        private void AfterDeviceConnected()
        {
            // Settings are saved first so the region and token chosen so far are stored before the
            // network steps that follow.
            GameplaySettings.SaveToFile();

            // Device info is sent only on the boot-up pass; Proceed clears BootUp at its end.
            if (GameplaySettings.DeviceToken.Exists() && GameplaySettings.BootUp)
            {
                GameMaster.Network.SendRequest(new UserSetDeviceInfoRequest(GameMaster.Analytics.UserSource()), null);
            }

            if (AndroidExtensions.IsPlayServicesAvailable() == false)
            {
                AlertManager.Instance.ShowAlert("T_GOOGLE_SERVICES_UPDATE_REQUIRED");
            }

            Flows.GetStartupProfiler().SetMilestone("check_static_data");

            GameMaster.World.StaticData.CheckForNewData(() =>
            {
                Flows.GetStartupProfiler().SetMilestone("check_static_data - finished");

                // The callback gives up if the player has left the loading screen or stored static
                // data fails to load.
                if (GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.Loading)
                {
                    return;
                }

                if (!GameMaster.World.StaticData.LoadStoredData())
                {
                    return;
                }

                // Assets download at once when the policy is accepted, when no check is required,
                // or in UserCanAccept mode once the popup has been shown; otherwise the popup
                // appears, and acceptance schedules DownloadAssets after 1 second.
                if (CrossRegionSettings.PrivacyPolicyAccepted.Get()
                    || GameMaster.Flags.PrivacyPolicyCheck == PrivacyPolicyCheckType.None
                    || (GameMaster.Flags.PrivacyPolicyCheck == PrivacyPolicyCheckType.UserCanAccept
                        && CrossRegionSettings.PrivacyPolicyShowed.Get()))
                {
                    DownloadAssets();
                }
                else
                {
                    PopupManager.Instance.ShowPopup(PopupType.PrivacyPolicyAccept,
                        new QLPrivacyPolicyAcceptPopupBehaviour.Config()
                        {
                            OnPolicyAccepted = () =>
                            {
                                // Registered with this panel as creator, so OnDisable cancels it
                                // if the panel goes away first.
                                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1, DownloadAssets, this));
                            },
                            PrivacyPolicyCheckType = GameMaster.Flags.PrivacyPolicyCheck
                        },
                        null, () =>
                        {
                            // The popup's last callback marks the policy popup as shown and sends
                            // device info.
                            CrossRegionSettings.PrivacyPolicyShowed.Set(true);
                            GameMaster.Network.SendRequest(new UserSetDeviceInfoRequest(GameMaster.Analytics.UserSource()), null);
                        });
                }
            });
        }

        #endregion

        #region Downloading

        private void ShowDownloadPopup()
        {
            // Runs through the Dispatcher, so the panel may be destroyed or the screen changed by
            // then.
            if (this == null || Destroyed() || GameMaster.Switcher.CurrentScreen != SceneSwitcher.GameplayScreen.Loading)
            {
                return;
            }

            GameMaster.Analytics.InitialFlowEvent("sd_load");

            var bytesToDownload = GameMaster.Resources.TotalPacksToDownloadBytes;

            // Example: 60 MiB to download with the flag on shows the popup and waits for its last
            // callback before downloading; 40 MiB starts at once.
            if (bytesToDownload > MIN_DOWNLOAD_BYTES_TO_SHOW_POPUP && GameMaster.Flags.ShowDownloadPopup.Get())
            {
                GameMaster.Analytics.InitialFlowEvent("popup_download");

                PopupManager.Instance.ShowPopup(PopupType.DownloadAlert, new QLDownloadAlertPopup.Config
                {
                    BytesToDownload = bytesToDownload,
                },
                () =>
                {
                    GameMaster.Analytics.InitialFlowEvent("dl_open", true);
                },
                () =>
                {
                    GameMaster.Analytics.InitialFlowEvent("dl_start");
                    DownloadAssetPacks();
                });
            }
            else
            {
                DownloadAssetPacks();
            }
        }

        private void DownloadAssets()
        {
            Flows.GetStartupProfiler().SetMilestone("check_packs - start");
            // Downloads are resumed before the asset list request; the list callback passes
            // ShowDownloadPopup to the Dispatcher whatever list it receives.
            GameMaster.Resources.ResumeDownload();

            GameMaster.Resources.DownloadAssetsList(successList =>
            {
                Dispatcher.InvokeAsync(ShowDownloadPopup);
            }, Settings.Instance.NewAssetsCRC.Get());
        }

        private void DownloadAssetPacks()
        {
            // Progress callbacks only store the latest closure under a lock, so repeated reports
            // overwrite one another and Update shows the newest; installation start is passed to
            // the Dispatcher instead.
            var callbacks = new PackDownloadingCallbacks
            {
                OnDownloadingProgress = downloadProgress =>
                {
                    if (this == null)
                    {
                        return;
                    }

                    lock (_downloadingProgressSync)
                    {
                        _downloadingProgressAction = () => { UpdateDownloadingProgress(downloadProgress); };
                    }
                },
                OnInstallationStarted = () =>
                {
                    if (this == null)
                    {
                        return;
                    }

                    Dispatcher.InvokeAsync(SetToInstallation);
                },
                OnInstallationProgress = instllationPercentage =>
                {
                    if (this == null || Destroyed())
                    {
                        return;
                    }

                    lock (_installationProgressSync)
                    {
                        _installationProgressAction = () =>
                        {
                            UpdateInstallationProgress(instllationPercentage);
                        };
                    }
                }
            };

            Flows.GetStartupProfiler().SetMilestone("check_packs - success list");

            Dispatcher.InvokeAsync(() =>
            {
                // Downloading stays paused while the config is built and the pack download is set
                // up; it is resumed below only when packs must be fetched.
                GameMaster.Resources.PauseDownload();
                var config = new AssetsDownloadingConfig
                {
                    MaxParallelDownloadingJobs = GameMaster.Flags.AssetsDownloadingMaxParallelJobs,
                    AssetsDownloadingMemoryBudget = GameMaster.Flags.AssetsDownloadingMemoryBudget
                };

                // Low-memory devices are capped at a 5 MB downloading budget, whatever the flag
                // says.
                if (Device.GetMemoryEfficiency() == Device.MemoryEfficiency.Low)
                {
                    config.AssetsDownloadingMemoryBudget = 5 * 1024 * 1024; // 5 MB
                    GLog.Info("Forcing assets downloading budget to: " + config.AssetsDownloadingMemoryBudget);
                }

                // Low-performance devices download one pack at a time.
                if (Device.IsLowPerformanceDevice())
                {
                    config.MaxParallelDownloadingJobs = 1;
                    GLog.Info("Forcing max parallel downloading jobs to: " + config.MaxParallelDownloadingJobs);
                }

                GameMaster.Resources.DownloadAssetPacks(packsToDownloadCount =>
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        // The initial download is skipped when no packs are needed, when it is
                        // turned off in settings, or when local bundles are used; all three go to
                        // PrepareHero.
                        if (packsToDownloadCount == 0 || GameplaySettings.TurnOffInitialDownloading.Get() ||
                            GameMaster.IsUsingLocalBundles())
                        {
                            if (GameMaster.IsUsingLocalBundles())
                            {
                                GLog.Info("Skipping initial downloading: using local bundles");
                                // With local bundles, PrepareHero waits until the editor bundle
                                // data has been obtained.
                                EditorBundleLoaderData.ObtainData(() =>
                                {
                                    PrepareHero();
                                });
                            }
                            else
                            {
                                if (GameplaySettings.TurnOffInitialDownloading.Get())
                                {
                                    GLog.Info("Skipping initial downloading: its turned of in settings");
                                }
                                else
                                {
                                    GLog.Info("Skipping initial downloading: packs to download count: " + packsToDownloadCount);
                                }
                                PrepareHero();
                            }
                        }
                        else
                        {
                            SetDownloadObjects(true);
                            UpdateProgress(-1);
                            // Only a successful download marks every phase as downloaded and goes
                            // to PrepareHero.
                            GameMaster.Resources.OnAssetPacksDownloadedOnce(successPacks =>
                            {
                                if (successPacks)
                                {
                                    AnalyticsMarkPhasesAsDownloaded();
                                    PrepareHero();
                                }
                            });

                            // Downloading resumes only after the completion handler above is
                            // registered.
                            GameMaster.Resources.ResumeDownload();
                        }
                    });
                }, callbacks, null, config);
            });
        }

        private void Update()
        {
            // Each closure is copied under its lock and invoked outside it, so UI work never holds
            // a lock the download callbacks need. Download progress runs before installation
            // progress. A closure is not cleared after use, so it runs again every frame until a
            // newer one replaces it.
            Action action = null;

            lock (_downloadingProgressSync)
            {
                if (_downloadingProgressAction != null)
                {
                    action = _downloadingProgressAction;
                }
            }

            if (action != null)
            {
                action.Invoke();
            }
            
            action = null;

            lock (_installationProgressSync)
            {
                if (_installationProgressAction != null)
                {
                    action = _installationProgressAction;
                }
            }

            if (action != null)
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Path for a user with no hero yet: downloads pause while stored static data loads; if
        /// loading fails they stay paused and Proceed is not reached.
        /// </summary>
        private void CreateUser()
        {
            GameMaster.Resources.PauseDownload();

            if (GameMaster.World.StaticData.LoadStoredData() == false)
            {
                return;
            }

            SocialLogin.Check(false);

            GameMaster.Resources.ResumeDownload();
            Proceed();
        }

        #endregion

        #region Downloading phases

        private DownloadingPhase[] GetDownloadingPhases()
        {
            // Always the three-phase table, so progress and analytics are reported per phase.
            return _downloadingPhasesThree;
        }

        private void AnalyticsMarkPhasesAsDownloaded()
        {
            AnalyticsMarkPhasesAsDownloaded(GetDownloadingPhases().Length - 1);
        }

        /// <summary>
        /// Reports 100% for phases 0 to lastPhase, for example phases 0 and 1 when lastPhase is 1;
        /// a lastPhase of -1 reports none, and a table of one phase sends a single unphased event.
        /// </summary>
        private void AnalyticsMarkPhasesAsDownloaded(int lastPhase)
        {
            var phases = GetDownloadingPhases();

            if (phases.Length <= 1)
            {
                GameMaster.Analytics.InitialDownloadEvent(100);
                return;
            }

            for (int i = 0; i <= lastPhase; ++i)
            {
                GameMaster.Analytics.InitialDownloadEventPhased(100, i);
            }
        }

        #endregion

        #region Progressbars

        /// <summary>
        /// Maps overall progress onto the current phase. Example with progress 0.5: phase 0 ends at
        /// 0.25, below 0.5, and phase 1 ends at 0.60, so phase 1 is chosen and the bar shows (0.5 -
        /// 0.25) / (0.60 - 0.25), about 71.4%. With 100,000,000 total bytes the label reads
        /// 25,000,000 of 35,000,000 bytes, shown in kilobytes.
        /// </summary>
        private void UpdateDownloadingProgress(float progress)
        {
            if (this == null || Destroyed())
            {
                return;
            }

            if (!CanUpdateProgress() || _isInInstallationMode)
            {
                return;
            }

            var bytesToDownload = GameMaster.Resources.TotalPacksToDownloadBytes;
            var fixedProgress = progress;
            var currentBytesDownloaded = (int) (progress * bytesToDownload);

            var phases = GetDownloadingPhases();

            var currentPhase = 0;
            var currentPhasePreviousPercentage = 0f;
            var currentPhaseCurrentPercentage = 0f;

            while (currentPhase < phases.Length)
            {
                currentPhaseCurrentPercentage += phases[currentPhase].AllPacksPercentage;

                if (currentPhaseCurrentPercentage >= fixedProgress)
                {
                    break;
                }

                currentPhasePreviousPercentage = currentPhaseCurrentPercentage;
                currentPhase += 1;
            }

            // Progress past the summed boundaries, for example from float rounding near 1.0, is
            // kept in the last phase.
            if (currentPhase >= phases.Length)
            {
                currentPhase = phases.Length - 1;
            }

            // On entering a later phase, every earlier phase is reported complete and the label
            // changes to the new phase name; the first call, in phase 0, only sets the label.
            if (currentPhase > _currentDownloadingPhase)
            {
                AnalyticsMarkPhasesAsDownloaded(currentPhase - 1);

                var phase = phases[currentPhase];

                _currentDownloadingPhase = currentPhase;
                _downloadingLabel.text = Lexicon.GetByTextTag(phase.Name);
            }

            var normalizedPercentage = (fixedProgress - currentPhasePreviousPercentage) /
                                       (currentPhaseCurrentPercentage - currentPhasePreviousPercentage);

            var currentPhaseBytesDownloaded =
                (int) (currentBytesDownloaded - currentPhasePreviousPercentage * bytesToDownload);

            var currentPhaseMaxBytes =
                (int) (currentPhaseCurrentPercentage * bytesToDownload -
                       currentPhasePreviousPercentage * bytesToDownload);

            // The byte label is hidden until some bytes of the current phase have arrived.
            if (currentPhaseBytesDownloaded > 0 && currentPhaseMaxBytes > 0)
            {
                _bytesLabel.gameObject.Activate();
                _bytesLabel.text = string.Format(BYTES_FORMAT,
                    StringFormatter.BytesToHumanReadableKb(currentPhaseBytesDownloaded, 0),
                    StringFormatter.BytesToHumanReadableKb(currentPhaseMaxBytes, 0));
            }
            else
            {
                _bytesLabel.gameObject.Deactivate();
            }

            _infoLabel.text = string.Format(PCT_FORMAT, StringFormatter.Round(normalizedPercentage * 100, 1));
            _progressBar.Value = normalizedPercentage;

            if (progress > 0)
            {
                if (phases.Length > 1)
                {
                    // Phased analytics receive the percentage within the current phase, not the
                    // overall one.
                    GameMaster.Analytics.InitialDownloadEventPhased((int) (normalizedPercentage * 100),
                        _currentDownloadingPhase);
                }
                else
                {
                    GameMaster.Analytics.InitialDownloadEvent((int) (progress * 100));
                }
            }
        }

        private void UpdateInstallationProgress(float progress)
        {
            // Only the bar value changes here; the label text was set in SetToInstallation.
            if (_progressBar != null)
            {
                _progressBar.Value = progress;
            }

            if (progress > 0)
            {
                GameMaster.Analytics.InitialInstallationEvent((int) (progress * 100));
            }
        }

        private void SetToInstallation()
        {
            if (this == null || Destroyed())
            {
                return;
            }

            // From here on, download progress updates are ignored.
            _isInInstallationMode = true;

            _downloadingLabel.text = Lexicon.GetByTextTag(INSTALLING_TEXT);
            _loadingLabel.gameObject.Deactivate();
            _bytesLabel.gameObject.Deactivate();

            AnalyticsMarkPhasesAsDownloaded();
        }

        /// <summary>
        /// Shows overall progress without phases; used by TotalProgressDelegate, by LoadItemsLeft
        /// with 1 and by OnEnable and the download setup with -1.
        /// </summary>
        private void UpdateProgress(float progress)
        {
            if (!CanUpdateProgress())
            {
                return;
            }

            var bytesToDownload = GameMaster.Resources.TotalPacksToDownloadBytes;
            var currentBytesDownloaded = (long) (bytesToDownload * progress);
            // Both labels need a positive byte count; a value of -1 or 0 hides them.
            if (bytesToDownload > 0 && currentBytesDownloaded > 0 && progress >= 0)
            {
                _bytesLabel.gameObject.Activate();
                _bytesLabel.text = string.Format(BYTES_FORMAT,
                    StringFormatter.BytesToHumanReadable(currentBytesDownloaded, 0),
                    StringFormatter.BytesToHumanReadable(bytesToDownload, 0));
            }
            else
            {
                _bytesLabel.gameObject.Deactivate();
            }

            _infoLabel.gameObject.SetActive(progress > 0);
            _infoLabel.text = string.Format(PCT_FORMAT, StringFormatter.Round(progress * 100, 1));
            _progressBar.Value = progress;

            if (progress > 0)
            {
                GameMaster.Analytics.InitialDownloadEvent((int) (progress * 100));
            }
        }

        private bool CanUpdateProgress()
        {
            // Checks the component, its transform and its GameObject, so callbacks after a scene
            // change do nothing.
            return this != null && !Destroyed() && transform != null && !transform.Destroyed() && gameObject != null &&
                   !gameObject.Destroyed();
        }

        #endregion

        #region Delegates

        private void AddDelegates()
        {
            // Progress measuring is started before subscribing, so TotalProgressDelegate reports
            // on this new measurement.
            GameMaster.Resources.StartMeasureProgress();
            GameMaster.Resources.DownloadsLeftDelegate += LoadItemsLeft;
            GameMaster.Resources.TotalProgressDelegate += UpdateProgress;
        }

        /// <summary>
        /// PrepareHero calls this before AddDelegates, so a second pass never subscribes twice.
        /// </summary>
        private void RemoveDelegates()
        {
            GameMaster.Resources.DownloadsLeftDelegate -= LoadItemsLeft;
            GameMaster.Resources.TotalProgressDelegate -= UpdateProgress;
        }

        private void LoadItemsLeft(int count)
        {
            // Until the remaining count reaches 0 this does nothing; then it fills the bar,
            // unsubscribes and moves on to Proceed.
            if (count > 0)
            {
                return;
            }

            UpdateProgress(1f);
            RemoveDelegates();
            Proceed();
        }

        #endregion

        #region Initial Proceed

        private bool _isInitialized;
        private bool _isInitializing;
        private Coroutine _intializationCoroutine;

        #region Cleanups

        /// <summary>
        /// Counts calls against the CleanOldFiles flag: a negative flag turns cleaning off, and a
        /// flag of 0 cleans on every call. Example with flag 3: a counter of 1 becomes 2, and a
        /// counter of 3 removes old files and resets to 0.
        /// </summary>
        private static void CleanOldFiles()
        {
            if (GameMaster.Flags.CleanOldFiles < 0)
            {
                return;
            }

            if (CrossRegionSettings.FilesCleaningCounter.Get() >= GameMaster.Flags.CleanOldFiles)
            {
                FileStorage.Default.RemoveOldFiles();
                CrossRegionSettings.FilesCleaningCounter.Set(0);
            }
            else
            {
                CrossRegionSettings.FilesCleaningCounter.Modify(i => ++i);
            }
        }

        #endregion

        private void Proceed()
        {
            if (this == null || Destroyed())
            {
                return;
            }

            // Preloading and initialization are started on every pass; StartInitialization ignores
            // repeat calls while running or done.
            InitialAssetsPreloader.PreloadAssets();
            StartInitialization();

            // Polls every 5 frames until no resource loads remain and the preload, hero,
            // initialization and warm-up are all finished.
            if (GameMaster.Resources.GetAllCount() > 0
                || !InitialAssetsPreloader.AreAllAssetsPreloaded
                || !_isHeroPrepared
                || !_isInitialized
                || !GameMaster.AssetsWarmUp.IsWarmupFinished)
            {
                // The stopwatch starts on the first pass that waits for warm-up, and its total is
                // logged once everything is ready.
                if (!GameMaster.AssetsWarmUp.IsWarmupFinished && _waitForWarmUpStowatch == null)
                {
                    _waitForWarmUpStowatch = Stopwatch.StartNew();
                }

                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(5, Proceed, this));
                return;
            }

            if (_waitForWarmUpStowatch != null)
            {
                GLog.Info("Waited for warm up to finish for: " + _waitForWarmUpStowatch.Elapsed.TotalSeconds);
            }

            GameplaySettings.InitBadgeData();

            // The game start runs only while still on the loading screen, with a tutorial manager
            // present and the initial tutorial not started: it ends the startup profile, cleans
            // files, then shows the special offer or, failing that, the explore screen.
            if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Loading &&
                QLTutorialManager.Instance != null &&
                !QLTutorialManager.Instance.StartTutorial(TutorialType.Initial))
            {

                GameMaster.Analytics.InitialFlowEvent("game_start");
                Flows.GetStartupProfiler().End();

                CleanOldFiles();

                if (!GameMaster.World.HeroWelcomeOffer.TryDisplaySpecialOfferPanel(SHOW_SPECIAL_OFFER_DELAY))
                {
                    GameMaster.Switcher.ShowExploreScreen();
                }
            }

            if (GameMaster.World.Hero != null && GameplaySettings.HeroCreated.Get())
            {
                HeroRenderGetter.RefreshHeroBody();
            }

            if (GameMaster.World.HeroMiniEvents != null)
            {
                GameMaster.World.HeroMiniEvents.MarkProgressNotificationShown();
            }

            // A level 1 hero has every item marked as seen.
            if (GameMaster.Hero.Stats.Level == 1)
            {
                Di.Resolve<ItemsIndex>().MarkAllItemsAsSeen();
            }

            // Cleared so later passes through AfterDeviceConnected do not send device info again.
            GameplaySettings.BootUp = false;
        }

        private void StartInitialization()
        {
            if (this == null || Destroyed())
            {
                return;
            }

            // At most one initialization per enable, since OnEnable is the only place that clears
            // these flags.
            if (_isInitializing || _isInitialized)
            {
                return;
            }

            StopInitializationCoroutine();
            _intializationCoroutine = StartCoroutine(InitializationCoroutine());
        }

        private void StopInitializationCoroutine()
        {
            if (_intializationCoroutine == null)
            {
                return;
            }

            GLog.Info("StopInitializationCoroutine called");
            // Clears _isInitializing so a later StartInitialization can start the coroutine again
            // if it never finished.
            _isInitializing = false;
            StopCoroutine(_intializationCoroutine);
        }

        #endregion

        private Stopwatch _waitForWarmUpStowatch;

        public void Skip()
        {
            // Aborts pack downloading and goes straight to hero preparation with whatever assets
            // are present.
            GameMaster.Resources.AbortDownloading();
            PrepareHero();
        }

        private void PrepareHero()
        {
            // Resets hero bodies and the file cache and hides the download widgets before the user
            // is loaded or created.
            HeroBodiesManager.Instance.Initialize();
            ResourceLoader.ClearFileCache();
            SetDownloadObjects(false);

            if (GameplaySettings.HeroCreated.Get())
            {
                // With an existing hero, downloads pause while the user loads. If resources are
                // still queued afterwards, the progress delegates are subscribed again so
                // LoadItemsLeft calls Proceed when they finish; otherwise Proceed runs at once.
                GameMaster.Resources.PauseDownload();

                HeroLoader.LoadUser(() =>
                {
                    _isHeroPrepared = true;

                    if (GameMaster.Resources.GetAllCount() > 0)
                    {
                        RemoveDelegates();
                        AddDelegates();
                    }
                    else
                    {
                        Proceed();
                    }

                    GameMaster.Resources.ResumeDownload();
                }, true);
            }
            else
            {
                // With no hero there is nothing to load, so the flag is set and CreateUser handles
                // the rest.
                _isHeroPrepared = true;
                CreateUser();
            }
        }

        public void ReportProblem()
        {
            QLHelpshift.Instance.ShowFAQSection("23");
        }
    }
}
