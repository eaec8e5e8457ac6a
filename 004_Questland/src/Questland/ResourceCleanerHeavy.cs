/*
 * Runs a full memory clean on the main thread: completion callbacks are gathered into one static
 * event, and a single coroutine at a time waits out cleaning suppression, optionally waits for
 * pending asset bundle loads and then pauses loading, runs a garbage collection on a worker while
 * polling each frame, and every few runs unloads unused Unity assets. The progress flags, the
 * callback event and the unload counter are static, so every instance shares one clean.
 * ResetWaitTime briefly raises a ResourcesManager flag that restarts the bundle-wait timeout.
 */
using System;
using System.Collections;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Time = Tornelia.Stone.Utils.Time;

namespace Questland
{
    public class ResourceCleanerHeavy : IResourceCleaner
    {
        private static readonly object _gcLock = new object();

        /// <summary>
        /// Counts runs since the last asset unload; starting at 1 means that with a frequency of 2
        /// the first run raises it to 2 and unloads at once.
        /// </summary>
        private static int _resourceUnloadCounter = 1;

        private uint _resetWaitTimeJobID;
        private static bool _cleanInProgress;
        private static bool _isGcRunning;
        /// <summary>
        /// True only while queued callbacks are being invoked, so a Clean call made from inside one
        /// runs its own callback right away.
        /// </summary>
        private static bool _isExecutingCleanFinished;
        private static event Action OnCleanFinishedOnce;

        public void ResetWaitTime()
        {
            // Cancels any pending reset job, so repeated calls extend the window instead of an
            // earlier job clearing the flag early.
            GameMaster.Jobs.RemoveDelayedJob(ref _resetWaitTimeJobID);

            Cleaning.LogClean("enabling reset wait time");
            ResourcesManager.ResetWaitTime = true;
            // While the flag is set, the bundle-wait loop restarts its timeout every frame; this
            // job clears it five frames later.
            _resetWaitTimeJobID = GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(5, () =>
            {
                LogClean("disabling reset wait time");
                ResourcesManager.ResetWaitTime = false;
            }));
        }

        public void Clean(Action onFinished = null, bool isFromScreenSwitch = false, bool force = false, bool forceResourcesUnload = false)
        {
            LogClean("clean request");
            // Re-enters on the main thread with the same arguments, so the state checks and the
            // coroutine start happen there.
            if (!Dispatcher.IsMainThread)
            {
                Dispatcher.InvokeAsync(() => Clean(onFinished, isFromScreenSwitch, force, forceResourcesUnload));
                return;
            }

            // With cleaning disabled and no force, nothing is queued and the callback runs
            // synchronously.
            if(!force && !GameMaster.Flags.ClearResources.Get())
            {
                onFinished?.Invoke();
                return;
            }

            ResourcesManager.MaxBundlePauseTime = GameMaster.Flags.MaxResourceCleanWaitTime;

            if (onFinished != null)
            {
                if (_isExecutingCleanFinished)
                {
                    LogClean("duing finished execution, call action right away");
                    onFinished();
                }
                else
                {
                    LogClean("adding action to on finished event");
                    OnCleanFinishedOnce += onFinished;
                }
            }

            // A request made during an active run only adds its callback, which that run invokes
            // when it ends.
            if (_cleanInProgress)
            {
                LogClean("in progress... not starting again");
                return;
            }
            
            Log.Message(MessageType.Info, "cleaning resources");
            _cleanInProgress = true;
            CoroutineRunner.Run(CleanAsync(forceResourcesUnload));
        }

        private void InvokeOnCleanFinished()
        {
            // Bundle loading is unpaused even when no callbacks are queued.
            ResourcesManager.IsBundleLoadingPaused = false;
            if(OnCleanFinishedOnce == null)
            {
                return;
            }
            _isExecutingCleanFinished = true;
            // The event is detached and cleared before invoking, so each queued callback runs
            // once.
            var act = OnCleanFinishedOnce;
            OnCleanFinishedOnce = null;
            CallGuard.Invoke(act);
            _isExecutingCleanFinished = false;
        }

        private IEnumerator CleanAsync(bool forceResourcesUnload)
        {
            LogClean("clean coroutine started");
            
            // Under suppression, waiting callers are released at once; the run itself continues
            // after suppression ends.
            if (Cleaning.IsCleaningSuppressed())
            {
                InvokeOnCleanFinished();
                LogClean("Cleaning suppressed, calling 'finished' and waiting...");
            }
            while (Cleaning.IsCleaningSuppressed())
            {
                yield return null;
            }
            
            yield return null;
            
            if (GameMaster.Flags.IsWaitingForClean)
            {
                //wait for bundle loading
                double startWaitTimestamp = Time.SecondsSinceStartup;
                while (ResourcesManager.LoadingAssetBundlesCount > 0)
                {
                    // A raised reset flag restarts the timeout, so the clean keeps waiting while
                    // loads are being reported as active.
                    if(ResourcesManager.ResetWaitTime)
                    {
                        startWaitTimestamp = Time.SecondsSinceStartup;
                    }
                    var waitTime = Time.SecondsSinceStartup - startWaitTimestamp;
                    if (waitTime > GameMaster.Flags.MaxResourceCleanWaitTime)
                    {
                        GLog.StatWithoutLogs("waiting too long for bundle load...","wait time: ", waitTime);
                        break;
                    }
                    LogClean("wait bundles to load");
                    yield return null;
                }
                LogClean("all bundles loaded");

                ResourcesManager.IsBundleLoadingPaused = true;
            } 
            
            //gc
            lock (_gcLock)
            {
                _isGcRunning = true;
            }

            LogClean("gc start");
            // The collection runs off the main thread and clears the lock-guarded flag when done;
            // the loop below polls it once per frame.
            Future.Process(() =>
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();

                lock (_gcLock)
                {
                    _isGcRunning = false;
                }
            });
            while (true)
            {
                lock (_gcLock)
                {
                    if (!_isGcRunning)
                    {
                        LogClean("wait for gc");
                        break;
                    }
                }
                yield return null;
            }
            
            //resources
            _resourceUnloadCounter++;
            // With a frequency of 3 and the counter at 0, runs raise it to 1, 2, then 3, which
            // unloads and resets it to 0; a forced unload also resets the cycle.
            if (_resourceUnloadCounter % Cleaning.GetUnloadFrequency() == 0 || forceResourcesUnload)
            {
                if (forceResourcesUnload)
                    LogClean("Executing forced Resources.UnloadUnusedAssets");
                
                LogClean("gc finished, starting unload unused assets");
                yield return Resources.UnloadUnusedAssets();
                LogClean("unload unused finished");
                _resourceUnloadCounter = 0;
            }

            // The callbacks that ran during suppression were cleared; those queued since are called now.
            InvokeOnCleanFinished();

            // Cleared after the callbacks, so a Clean made from a callback runs that callback at
            // once but does not start another run.
            _cleanInProgress = false;
            ResourceLoader.PngHelper.OnMemoryCleaned();
            LogClean("clean coroutine finished");
        }

        private void LogClean(string message)
        {
            Cleaning.LogClean(message);
        }
    }
}
