/*
 * Runs a lighter, per-instance clean that only unloads unused Unity assets, with no garbage
 * collection. Clean filters requests through CanCleaningBeDone and calls a rejected request's
 * callback at once; otherwise it adds the callback to a per-instance delegate and starts the
 * UnloadUnused coroutine unless one is already running. The coroutine optionally waits for pending
 * bundle loads, pauses bundle loading during the unload, then resets its state, unpauses loading
 * and invokes the collected callbacks once. ResetWaitTime does nothing here.
 */
using System;
using System.Collections;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Time = Tornelia.Stone.Utils.Time;

namespace Questland
{
    public class ResourceCleanerLight : IResourceCleaner
    {
        private double _lastTimestamp;
        private bool _isCleanInProgress;
        private Action _onCleanFinishedOnce;
        /// <summary>
        /// Counts screen-switch requests skipped since the last finished unload.
        /// </summary>
        private int _onScreenSwitchUnloadCounter;

        public void Clean(Action onFinished = null, bool isFromScreenSwitch = false, bool force = false, bool forceResourcesUnload = false)
        {
            // A rejected request never queues its callback; the callback runs synchronously.
            if (!CanCleaningBeDone(isFromScreenSwitch, force, forceResourcesUnload))
            {
                onFinished?.Invoke();
                return;
            }

            if (onFinished != null)
                _onCleanFinishedOnce += onFinished;

            if (_isCleanInProgress)
            {
                Cleaning.LogClean("cleaning already in progress");
                return; 
            }

            // Taken when a run starts, so the minimum interval is measured between run starts, not
            // ends.
            _lastTimestamp = Time.SecondsSinceStartup;
            _isCleanInProgress = true;
            Cleaning.LogClean("unload unused assets - enqueued");
            CoroutineRunner.Run(UnloadUnused());
        }

        private bool CanCleaningBeDone(bool isFromScreenSwitch, bool force, bool forceResourcesUnload)
        {
            Cleaning.LogClean("Clean called");

            if (isFromScreenSwitch)
            {
                int framesToWait = Cleaning.GetUnloadFrequency();

                // Only forceResourcesUnload bypasses this, not force. With a frequency of 3 and
                // the counter at 0, screen-switch calls are skipped while it rises to 1, 2 and 3;
                // the fourth passes because 3 > 3 is false.
                if (!forceResourcesUnload && framesToWait > _onScreenSwitchUnloadCounter)
                {
                    _onScreenSwitchUnloadCounter++;
                    Cleaning.LogClean("Skipping clean on screen change - waiting for frequency counter");
                    return false;
                }
            }

            // This screen check applies even to forced requests.
            if (GameMaster.IsInstanceCreated() &&
                GameMaster.Switcher != null &&
                SceneSwitcher.ShouldSkipResourceCleanOnScreen(GameMaster.Switcher.CurrentScreen))
            {
                Cleaning.LogClean("Skipping clean on this screen.");
                return false;
            }

            var passedTime = Time.SecondsSinceStartup - _lastTimestamp;
            // _lastTimestamp starts at 0, so the first call passes once startup time exceeds the
            // interval.
            if (passedTime < GameMaster.Flags.CleanMinTimeInterval && !force && !forceResourcesUnload)
            {
                Cleaning.LogClean("cleaning skipped - another clean was recently done");
                return false;
            }

            return true;
        }

        private IEnumerator UnloadUnused()
        {
            Cleaning.LogClean("unload unused assets - starting");
            // Same bounded wait as the heavy cleaner; the reset flag it reads is only raised by
            // other code, since ResetWaitTime here is empty.
            if (GameMaster.Flags.IsWaitingForClean)
            {
                //wait for bundle loading
                double startWaitTimestamp = Time.SecondsSinceStartup;
                while (ResourcesManager.LoadingAssetBundlesCount > 0)
                {
                    if (ResourcesManager.ResetWaitTime)
                    {
                        startWaitTimestamp = Time.SecondsSinceStartup;
                    }

                    var waitTime = Time.SecondsSinceStartup - startWaitTimestamp;
                    if (waitTime > GameMaster.Flags.MaxResourceCleanWaitTime)
                    {
                        GLog.StatWithoutLogs("waiting too long for bundle load...", "wait time: ", waitTime);
                        break;
                    }
                    Cleaning.LogClean("wait bundles to load");
                    yield return null;
                }
                Cleaning.LogClean("all bundles loaded");

                ResourcesManager.IsBundleLoadingPaused = true;
            } 
            
            //unload
            yield return Resources.UnloadUnusedAssets();
            // State is reset before callbacks run, so a callback that calls Clean starts a new
            // run; callbacks it adds here are kept for that run.
            _isCleanInProgress = false;
            // Resetting the counter makes the next screen switches wait the full frequency again.
            _onScreenSwitchUnloadCounter = 0;
            Cleaning.LogClean("unload unused assets - finished, calling callbacks");
            ResourcesManager.IsBundleLoadingPaused = false;
            // Detached before invoking, so each collected callback runs exactly once.
            var callbacks = _onCleanFinishedOnce;
            _onCleanFinishedOnce = null;
            if (callbacks != null)
            {
                callbacks();
            }
            Cleaning.LogClean("unload unused assets - callbacks called");
        }

        /// <summary>
        /// Intentionally a no-op: this cleaner never raises the wait-reset flag.
        /// </summary>
        public void ResetWaitTime()
        {
        }
    }
}
