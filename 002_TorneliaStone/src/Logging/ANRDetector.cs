/*
 * Watches for a stalled main thread by letting a background thread add 100 ms to a counter on each
 * step while the main thread is expected to zero it through Reset. Reset arrives either through
 * Dispatcher.InvokeAsync or from TickOnMainThread, depending on the constructor flag. Once the
 * counter reaches 5000 without a Reset, thread states and optional logs are saved to a file under
 * "anr". The next Reset writes that file's text as a warning and deletes it. Pause and Resume both
 * reset, so time spent paused never counts toward the limit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Threading;

namespace Tornelia.Stone.Logging
{
    public class ANRDetector : IDisposable
    {
        private readonly ThreadSafeBool _running = new ThreadSafeBool();

        private Thread _thread;

        private readonly ThreadSafeBool _isMainThreadAlive = new ThreadSafeBool();
        private const int STEP = 100;

        private const int ANR_DELAY = 5000;

        private readonly ThreadSafeLong _counter = new ThreadSafeLong();

        private readonly ThreadSafeBool _isANR = new ThreadSafeBool();

        private readonly Func<string> _getLogs;

        private readonly bool _useCustomMainThreadCall;

        private string _lastSavedFileName;
        private readonly ThreadSafeBool _isPaused = new ThreadSafeBool();

        public ANRDetector(Func<string> getLogs, bool useCustomMainThreadCall)
        {
            _getLogs = getLogs;
            _useCustomMainThreadCall = useCustomMainThreadCall;
        }

        /// <summary>
        /// Only clears the loop flag, so the detector thread exits after its current sleep; the
        /// thread is not joined.
        /// </summary>
        public void Dispose()
        {
            _running.Value = false;
        }

        public void Start()
        {
            _thread = new Thread(CheckLoop) { IsBackground = true, Name = "stone_anr_detector" };

            _running.Value = true;

            _isMainThreadAlive.Value = true;

            _thread.Start();
        }

        private void CheckLoop()
        {
            _counter.Value = 0;

            while (_running.Value)
            {
                Thread.Sleep(STEP);

                // The counter grows even while paused, which is why Resume must call Reset before
                // unpausing.
                _counter.Value += STEP;

                if (_isPaused.Value) continue;

                // The _isANR flag keeps one stall from being saved more than once. For example, if
                // the main thread blocks, the counter hits 5000 after 50 steps and LogData runs
                // once, not on every later step.
                if (!_isANR.Value && _counter.Value >= ANR_DELAY)
                {
                    _isANR.Value = true;

                    LogData();
                }

                // A new Reset is requested only after the previous one has run and set the flag
                // back to true, so at most one dispatched Reset is pending at a time.
                if (_isMainThreadAlive.Value && _running.Value)
                {
                    _isMainThreadAlive.Value = false;

                    if (!_useCustomMainThreadCall)
                    {
                        Dispatcher.InvokeAsync(Reset);
                    }
                }
            }
        }

        private void Reset()
        {
            _isMainThreadAlive.Value = true;

            _counter.Value = 0;

            _isANR.Value = false;

            if (!string.IsNullOrEmpty(_lastSavedFileName))
            {
                string content = FileStorage.Default.LoadText(_lastSavedFileName, false, false);

                GLog.Warning("ANR warning", "-------------- LOG START ---------------" + content +
                                                    "--------------- LOG END ----------------");

                FileStorage.Default.RemoveFile(_lastSavedFileName);

                _lastSavedFileName = null;
            }
        }

        public void TickOnMainThread()
        {
            // With the custom flag set, the host must call this regularly. Otherwise nothing
            // zeroes the counter and a stall is reported after five seconds.
            if (_useCustomMainThreadCall)
            {
                Reset();
            }
        }

        private void LogData()
        {
            string content = CollectData();

            // If collection fails or yields nothing, no file name is kept, so the next Reset has
            // nothing to report.
            if (string.IsNullOrEmpty(content)) return;

            _lastSavedFileName = Path.Combine("anr", $"{DateTime.Now:yyyyMMddHHmmss}.txt");

            FileStorage.Default.SaveFile(_lastSavedFileName, content, null, false, false);
        }

        private string CollectData()
        {
            try
            {
                var sb = new StringBuilder();

                foreach (ProcessThread thread in Process.GetCurrentProcess().Threads)
                {
                    sb.AppendLine($"tid:{thread.Id} reason:{thread.SafeWaitReason()} state:{thread.ThreadState}");
                }

                if (_getLogs != null)
                {
                    sb.AppendLine(_getLogs());
                }

                return sb.ToString();
            }
            catch (Exception e)
            {
                GLog.Warning("error collecting anr data", e.Message);

                return null;
            }
        }

        public void Pause()
        {
            _isPaused.Value = true;

            Reset();
        }

        public void Resume()
        {
            Reset();

            _isPaused.Value = false;
        }
    }
}
