/*
 * Runs Firebase Analytics calls on one background thread instead of on the caller's thread, and
 * limits how many run per second. Each public method wraps its SDK call in a closure and passes it
 * to EnqueueFirebaseAction. That method drops the call when analytics is off or running in the
 * editor, and also when the queue is over its length cap. Otherwise it queues the call and signals
 * _sendEvent. The sender thread sleeps on that event while the queue is empty, then dequeues and
 * runs each action. It skips low-priority actions once the per-second count is exceeded. LogEvent
 * overloads are low priority, while user id, screen and user property calls are not.
 */
#region

using System;
using System.Threading;
using Firebase.Analytics;
using Tornelia.Stone.Threading;
using Questland;
using Tornelia.Stone;

#endregion

public class IQLFirebaseImpl : IQLFirebaseAnalytics
{
    /// <summary>
    /// Started in the constructor and never stopped; as a background thread it does not keep the
    /// process alive.
    /// </summary>
    private readonly Thread _eventSenderThread;
    private readonly ConcurrentQueue<FirebaseAction> _actionsQueue;
    /// <summary>
    /// Auto-reset, so each WaitOne consumes one Set from EnqueueFirebaseAction and the next wait
    /// blocks again.
    /// </summary>
    private readonly AutoResetEvent _sendEvent = new AutoResetEvent(false);
    private bool _wasInitialized;
    /// <summary>
    /// Start of the current one-second rate window; only the sender thread reads and writes this
    /// and _eventsThisSecond.
    /// </summary>
    private DateTime _lastEventSecond;
    private int _eventsThisSecond;
    /// <summary>
    /// Makes sure only the first rate-limit drop is logged as a warning; later drops go to info.
    /// </summary>
    private bool _wasEventRateExceededLogged;
    private bool _queueTooBigLogged;

    public IQLFirebaseImpl()
    {
        MaxEventsPerSecond = 10;
        MaxEventsQueueLength = 50;
        // The first window starts at construction time, not at the first event.
        _lastEventSecond = DateTime.Now;
        _actionsQueue = new ConcurrentQueue<FirebaseAction>();
        // Created here and started on the next line, so the loop is already waiting before any
        // action can be enqueued.
        _eventSenderThread = new Thread(SenderThreadMethod) {Name = "QL Firebase Analytics sender thread", IsBackground = true};
        _eventSenderThread.Start();
    }

    public int MaxEventsPerSecond { get; set; }
    public int MaxEventsQueueLength { get; set; }

    private void SenderThreadMethod()
    {
        while (true)
        {
            // Waits only when the queue is empty; if items are already queued it keeps draining
            // without blocking.
            if (_actionsQueue.Count == 0)
                _sendEvent.WaitOne();

            var now = DateTime.Now;
            // The window restarts when a dequeue finds at least one second has passed since the
            // last reset, so windows follow event timing rather than clock seconds.
            if ((now - _lastEventSecond).TotalSeconds >= 1)
            {
                _eventsThisSecond = 0;
                _lastEventSecond = now;
            }

            var action = _actionsQueue.Dequeue();
            // A null from Dequeue is skipped without counting toward the rate.
            if (action == null)
                continue;

            // Counted before the check and for both priorities, so high-priority calls also use up
            // the budget of low-priority ones.
            _eventsThisSecond++;

            // With MaxEventsPerSecond 10, the 11th and later actions within one window are dropped
            // if low priority; high-priority ones still run.
            if (action.IsLowPriority && _eventsThisSecond > MaxEventsPerSecond)
            {
                LogInfo($"Queue length: {_actionsQueue.Count}");
                if (!_wasEventRateExceededLogged)
                {
                    LogWarning("Max events per second exceeded! This won't be logged again.");
                    _wasEventRateExceededLogged = true;
                }
                else
                    LogInfo("Max events per second exceeded! Dropping event");
            }
            else
            {
                // Exceptions from the SDK call are caught so one failing call does not end the
                // sender loop.
                try
                {
                    action.Action();
                }
                catch (Exception e)
                {
                    LogInfo($"Exception: {e}");
                    LogWarning("Exception while sending Firebase Analytics event.");
                }
            }
        }
    }

    public void SetUserId(string userId)
    {
        LogDebug($"Setting UserID to: '{userId}'");

        EnqueueFirebaseAction(() =>
        {
            // Enabling collection and setting the id share one action, so they run back to back in
            // this order.
            FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
            FirebaseAnalytics.SetUserId(userId);
        });
    }

    public void LogEvent(string name)
    {
        // Names are normalized on the caller's thread before queuing, so the debug text and the
        // sent event use the same name.
        name = QLFirebaseAnalytics.PrepareName(name);
        LogDebug($"Enqueuing event '{name}'");

        EnqueueFirebaseAction(() => { FirebaseAnalytics.LogEvent(name); }, true);
    }

    public void LogEvent(string name, string parameterName, string parameterValue)
    {
        name = QLFirebaseAnalytics.PrepareName(name);
        LogDebug($"Enqueueing event '{name}' param: '{parameterName}' value: '{parameterValue}'");

        EnqueueFirebaseAction(() => { FirebaseAnalytics.LogEvent(name, parameterName, parameterValue); }, true);
    }

    public void LogEvent(string name, string parameterName, double parameterValue)
    {
        name = QLFirebaseAnalytics.PrepareName(name);
        LogDebug($"Enqueueing event '{name}' param: '{parameterName}' value: '{parameterValue}'");

        EnqueueFirebaseAction(() => { FirebaseAnalytics.LogEvent(name, parameterName, parameterValue); }, true);
    }

    public void LogEvent(string name, string parameterName, int parameterValue)
    {
        name = QLFirebaseAnalytics.PrepareName(name);
        LogDebug($"Enqueueing event '{name}' param: '{parameterName}' value: '{parameterValue}'");

        EnqueueFirebaseAction(() => { FirebaseAnalytics.LogEvent(name, parameterName, parameterValue); }, true);
    }

    public void LogEvent(string name, string parameterName, long parameterValue)
    {
        name = QLFirebaseAnalytics.PrepareName(name);
        LogDebug($"Enqueueing event '{name}' param: '{parameterName}' value: '{parameterValue}'");

        EnqueueFirebaseAction(() => { FirebaseAnalytics.LogEvent(name, parameterName, parameterValue); }, true);
    }

    public void LogEvent(string name, params Parameter[] parameters)
    {
        name = QLFirebaseAnalytics.PrepareName(name);
        LogDebug($"Enqueueing event '{name}' with more than one parameter");

        // The parameters array is captured by reference; it is read only when the sender thread
        // runs the action.
        EnqueueFirebaseAction(() => { FirebaseAnalytics.LogEvent(name, parameters); }, true);
    }

    public void SetCurrentScreen(string screenName, string screenClass)
    {
        LogDebug($"Setting screen to '{screenName}'");
        EnqueueFirebaseAction(() => { FirebaseAnalytics.SetCurrentScreen(screenName, screenClass); });
    }

    public void SetUserProperty(string name, string property)
    {
        LogDebug($"Setting user property '{name}' to value '{property}'");
        EnqueueFirebaseAction(() => { FirebaseAnalytics.SetUserProperty(name, property); });
    }

    private void EnqueueFirebaseAction(Action action, bool isLowPriority = false)
    {
        // When disabled or in the editor, calls return before the initial screen is set and before
        // anything is queued.
        if (!GameMaster.Flags.UseFirebaseAnalytics || UnityEngine.Application.isEditor)
            return;

        // On the first accepted call, the initial screen is set directly on the caller's thread,
        // ahead of anything the sender thread runs.
        if (!_wasInitialized)
        {
            FirebaseAnalytics.SetCurrentScreen(SceneSwitcher.GameplayScreen.Empty.ToString(), string.Empty);
            _wasInitialized = true;
        }

        // Uses a strict greater-than, so with MaxEventsQueueLength 50 an enqueue at count 50 still
        // succeeds and the queue can hold 51; rejected calls of either priority are lost.
        if (_actionsQueue.Count > MaxEventsQueueLength)
        {
            LogInfo($"Current queue length: {_actionsQueue.Count}");
            if (!_queueTooBigLogged)
            {
                LogStat("Firebase max events queue length exceeded. This won't be logged again.");
                _queueTooBigLogged = true;
            }

            return;
        }

        _actionsQueue.Enqueue(new FirebaseAction {Action = action, IsLowPriority = isLowPriority});
        // Wakes the sender thread if it is waiting on an empty queue.
        _sendEvent.Set();
    }

    private void LogDebug(string text)
    {
    }

    private void LogInfo(string text)
    {
        GLog.Info($"[FIREBASE] {text}");
    }

    private void LogStat(string text)
    {
        GLog.Info($"[FIREBASE] {text}");
    }

    private void LogWarning(string text)
    {
        GLog.Warning($"[FIREBASE] {text}");
    }

    /// <summary>
    /// Pairs an SDK call with its priority; IsLowPriority marks calls the sender may drop under
    /// rate limiting.
    /// </summary>
    private class FirebaseAction
    {
        public Action Action;
        public bool IsLowPriority;
    }
}
