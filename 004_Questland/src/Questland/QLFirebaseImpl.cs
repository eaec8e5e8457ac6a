/*
 * Sends Firebase Analytics calls from a background thread. Each public method wraps its call in a
 * closure and hands it to EnqueueFirebaseAction. That method drops the closure unless the
 * safeguard reported Firebase usable, the flag is on, the app is not in the editor and the queue
 * is not over MaxEventsQueueLength; otherwise it queues the closure and signals the sender. The
 * sender thread waits only when the queue is empty, counts sends per one-second window and drops
 * low-priority items (the LogEvent overloads) past MaxEventsPerSecond. User ID, screen and user
 * property calls are never dropped for rate. _isFirebaseSafeToUse is shared between the callback,
 * the callers and the sender thread.
 */
#region

using System;
using System.Threading;
using Firebase.Analytics;
using Tornelia.Stone.Threading;
using Tornelia.Stone;

#endregion

namespace Questland
{
	public class QLFirebaseImpl : IQLFirebaseAnalytics
	{
		/// <summary>
		/// Auto-reset, so each Set releases one WaitOne. Extra Sets are harmless because the thread
		/// keeps draining without waiting while the queue is non-empty.
		/// </summary>
		private readonly AutoResetEvent _sendEvent = new AutoResetEvent(false);
		private readonly Thread _eventSenderThread;
		private readonly ConcurrentQueue<FirebaseAction> _actionsQueue;

		private bool _wasInitialScreenSet = false;

		/// <summary>
		/// Window start and count are touched only by the sender thread.
		/// </summary>
		private DateTime _lastEventSecond;
		private int _eventsThisSecond;
		private bool _wasEventRateExceededLogged;
		private bool _queueTooBigLogged;

		/// <summary>
		/// Written by the FirebaseSafeguard callback and read on other threads, hence volatile.
		/// Until that callback reports true, every enqueue is dropped.
		/// </summary>
		private volatile bool _isFirebaseSafeToUse;

		public int MaxEventsPerSecond { get; set; }
		public int MaxEventsQueueLength { get; set; }

		public QLFirebaseImpl()
		{
			MaxEventsPerSecond = 10;
			MaxEventsQueueLength = 50;

			_lastEventSecond = DateTime.Now;
			_actionsQueue = new ConcurrentQueue<FirebaseAction>();
			_eventSenderThread = new Thread(SenderThreadMethod);
			_eventSenderThread.Name = "QL Firebase Analytics sender thread";
			// A background thread, so this endless loop does not keep the process alive.
			_eventSenderThread.IsBackground = true;
			_eventSenderThread.Start();

			FirebaseSafeguard.ExecuteWhenInitialized(safeToUse => { _isFirebaseSafeToUse = safeToUse; });
		}

		private void SenderThreadMethod()
		{
			while (true)
			{
				if (_actionsQueue.Count == 0)
					_sendEvent.WaitOne();

				DateTime now = DateTime.Now;
				// Resets the count once a second has passed since the window started.
				if ((now - _lastEventSecond).TotalSeconds >= 1)
				{
					_eventsThisSecond = 0;
					_lastEventSecond = now;
				}

				if (!_isFirebaseSafeToUse)
					continue;

				SetInitialScreen();

				FirebaseAction eventToSend = _actionsQueue.Dequeue();
				if (eventToSend == null)
					continue;

				// Counted before the priority check, so high-priority sends also use up the
				// per-second budget. For example, with a limit of 10, an 11th low-priority item in
				// the same window is dropped.
				_eventsThisSecond++;

				if (eventToSend.IsLowPriority && _eventsThisSecond > MaxEventsPerSecond)
				{
					LogInfo("Queue length: " + _actionsQueue.Count);
					if (!_wasEventRateExceededLogged)
					{
						LogWarning("Max events per second exceeded! This won't be logged again.");
						_wasEventRateExceededLogged = true;
					}
					else
					{
						LogInfo("Max events per second exceeded! Dropping event");
					}
				}
				else
				{
					// Exceptions are caught so one failing call does not end the sender loop.
					try
					{
						eventToSend.Action();
					}
					catch (Exception ex)
					{
						LogInfo("Exception: " + ex);
						LogWarning("Exception while sending Firebase Analytics event.");
					}
				}
			}
		}


		public void SetUserId(string userId)
		{
			LogDebug("Setting UserID to: '" + userId + "'");
			EnqueueFirebaseAction(() =>
			{
				// Collection is enabled before the user ID is set.
				FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
				FirebaseAnalytics.SetUserId(userId);
			});
		}


		public void LogEvent(string name)
		{
			// The name is normalised before being logged and captured by the closure.
			name = QLFirebaseAnalytics.PrepareName(name);

			LogDebug("Enqueuing event '" + name + "'");
			EnqueueFirebaseAction(() =>
			{
				FirebaseAnalytics.LogEvent(name);
			}, true);
		}

		public void LogEvent(string name, string parameterName, string parameterValue)
		{
			name = QLFirebaseAnalytics.PrepareName(name);

			LogDebug("Enqueueing event '" + name + "' param: '" + parameterName + "' value: '" + parameterValue + "'");
			EnqueueFirebaseAction(() =>
			{
				FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
			}, true);
		}

		public void LogEvent(string name, string parameterName, double parameterValue)
		{
			name = QLFirebaseAnalytics.PrepareName(name);

			LogDebug("Enqueueing event '" + name + "' param: '" + parameterName + "' value: '" + parameterValue + "'");
			EnqueueFirebaseAction(() =>
			{
				FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
			}, true);
		}

		public void LogEvent(string name, string parameterName, int parameterValue)
		{
			name = QLFirebaseAnalytics.PrepareName(name);

			LogDebug("Enqueueing event '" + name + "' param: '" + parameterName + "' value: '" + parameterValue + "'");
			EnqueueFirebaseAction(() =>
			{
				FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
			}, true);
		}

		public void LogEvent(string name, string parameterName, long parameterValue)
		{
			name = QLFirebaseAnalytics.PrepareName(name);

			LogDebug("Enqueueing event '" + name + "' param: '" + parameterName + "' value: '" + parameterValue + "'");
			EnqueueFirebaseAction(() =>
			{
				FirebaseAnalytics.LogEvent(name, parameterName, parameterValue);
			}, true);
		}

		public void LogEvent(string name, params Parameter[] parameters)
		{
			name = QLFirebaseAnalytics.PrepareName(name);

			LogDebug("Enqueueing event '" + name + "' with more than one parameter");
			EnqueueFirebaseAction(() =>
			{
				FirebaseAnalytics.LogEvent(name, parameters);
			}, true);
		}


		public void SetCurrentScreen(string screenName, string screenClass)
		{
			LogDebug("Setting screen to '" + screenName + "'");
			EnqueueFirebaseAction(() =>
			{
				FirebaseAnalytics.SetCurrentScreen(screenName, screenClass);
			});
		}

		public void SetUserProperty(string name, string property)
		{
			LogDebug("Setting user property '" + name + "' to value '" + property + "'");
			EnqueueFirebaseAction(() =>
			{
				FirebaseAnalytics.SetUserProperty(name, property);
			});
		}


		/// <summary>
		/// Runs from both the enqueue path and the sender thread, and sets the Empty gameplay
		/// screen only once.
		/// </summary>
		private void SetInitialScreen()
		{
			if (_wasInitialScreenSet || !_isFirebaseSafeToUse)
				return;

			FirebaseAnalytics.SetCurrentScreen(SceneSwitcher.GameplayScreen.Empty.ToString(), string.Empty);
			_wasInitialScreenSet = true;
		}

		private void EnqueueFirebaseAction(Action action, bool isLowPriority = false)
		{
			if (!_isFirebaseSafeToUse)
			{
				return;
			}

			if (!GameMaster.Flags.UseFirebaseAnalytics || UnityEngine.Application.isEditor)
				return;

			SetInitialScreen();

			// Uses a strict comparison, so with a limit of 50 the queue can still reach 51. Beyond
			// that, actions are dropped and the stat is logged once.
			if (_actionsQueue.Count > MaxEventsQueueLength)
			{
				LogInfo("Current queue length: " + _actionsQueue.Count);
				if (!_queueTooBigLogged)
				{
					LogStat("Firebase max events queue length exceeded. This won't be logged again.");
					_queueTooBigLogged = true;
				}
				return;
			}

			_actionsQueue.Enqueue(new FirebaseAction()
			{
				Action = action,
				IsLowPriority = isLowPriority
			});

			_sendEvent.Set();
		}

		private class FirebaseAction
		{
			public Action Action;
			public bool IsLowPriority;
		}

		/// <summary>
		/// Empty body, so debug messages are discarded.
		/// </summary>
		private void LogDebug(string text)
		{
		}

		private void LogInfo(string text)
		{
			GLog.Info("[FIREBASE] " + text);
		}

		private void LogStat(string text)
		{
			GLog.Info("[FIREBASE] " + text);
		}

		private void LogWarning(string text)
		{
			GLog.Warning("[FIREBASE] " + text);
		}
	}
}
