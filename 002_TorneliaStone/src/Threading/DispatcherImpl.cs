using System;
using System.Collections.Generic;
using System.Threading;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// Queue-based dispatcher: work posted from any thread waits until the main thread calls
	/// <see cref="TickOnMainThread"/>. The main thread is the one that created the instance.
	/// </summary>
	internal class DispatcherImpl : IDispatcherImpl
	{
		private int _mainThreadId;
		private readonly Queue<Action> _queue = new Queue<Action>();
		private readonly List<Action> _running = new List<Action>();

		public DispatcherImpl()
		{
			_mainThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		/// <summary>
		/// Names the calling thread as the main one; work already queued stays queued.
		/// </summary>
		public void TakeCurrentThreadAsMain()
		{
			_mainThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		public bool IsMainThread
		{
			get { return Thread.CurrentThread.ManagedThreadId == _mainThreadId; }
		}

		public void InvokeAsync(Func<object> action, Action<object> onFinish)
		{
			InvokeAsync(() =>
			{
				var result = action();
				onFinish?.Invoke(result);
			});
		}

		public void InvokeAsync(Action action)
		{
			if (action == null)
				return;
			lock (_queue)
				_queue.Enqueue(action);
		}

		public void Invoke(Func<object> action, Action<object> onFinish)
		{
			Invoke(() =>
			{
				var result = action();
				onFinish?.Invoke(result);
			});
		}

		/// <summary>
		/// On the main thread the action runs at once; from another thread the caller blocks
		/// until the main thread has run it in its next tick. An exception is passed back to the
		/// caller.
		/// </summary>
		public void Invoke(Action action)
		{
			if (action == null)
				return;
			if (IsMainThread)
			{
				action();
				return;
			}

			Exception error = null;
			using (var done = new ManualResetEventSlim(false))
			{
				InvokeAsync(() =>
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						error = e;
					}
					finally
					{
						done.Set();
					}
				});
				done.Wait();
			}

			if (error != null)
				throw new InvalidOperationException("Dispatched action failed", error);
		}

		/// <summary>
		/// Runs what was queued before this call; work queued while running waits for the next
		/// tick. A failing action is logged and the rest still run.
		/// </summary>
		public void TickOnMainThread()
		{
			lock (_queue)
			{
				_running.AddRange(_queue);
				_queue.Clear();
			}

			for (int i = 0; i < _running.Count; i++)
				CallGuard.Invoke(_running[i]);
			_running.Clear();
		}
	}
}
