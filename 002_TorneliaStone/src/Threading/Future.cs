using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// Starting points for work off the main thread.
	/// </summary>
	public static class Future
	{
		/// <summary>
		/// When set, each future remembers the stack that started it and logs it with a failure.
		/// </summary>
		public static bool ProduceSourceStack;

		/// <summary>
		/// Runs the action on a worker thread.
		/// </summary>
		public static IFuture<object> Process(Action action)
		{
			return new Future<object>().Process(() =>
			{
				action();
				return null;
			});
		}

		/// <summary>
		/// Runs the work on a worker thread, then hands the finished future to onFinished on the
		/// main thread (at its next dispatcher tick).
		/// </summary>
		public static IFuture<T> Process<T>(Action work, FutureCallback<T> onFinished)
		{
			var future = new Future<T>();
			future.OnComplete(f => Dispatcher.InvokeAsync(() => onFinished?.Invoke(f)));
			return future.Process(() =>
			{
				work();
				return default(T);
			});
		}
	}

	/// <summary>
	/// A value that arrives later: from <see cref="Process"/> on a worker thread, or set by its
	/// producer with <see cref="SetValue"/> / <see cref="SetError"/>. Callbacks registered after
	/// the end run at once on the registering thread; otherwise on the finishing thread, or for
	/// work from <see cref="Process"/> on the main thread (at its next dispatcher tick).
	/// </summary>
	public class Future<T> : IFuture<T>
	{
		private readonly object _lock = new object();
		private readonly List<FutureCallback<T>> _onSuccess = new List<FutureCallback<T>>();
		private readonly List<FutureCallback<T>> _onError = new List<FutureCallback<T>>();
		private readonly List<FutureCallback<T>> _onComplete = new List<FutureCallback<T>>();
		private volatile FutureState _state = FutureState.Pending;
		private string _sourceStack;
		private bool _processed;

		public FutureState State
		{
			get { return _state; }
		}

		public T Value { get; private set; }

		public Exception Error { get; private set; }

		public IFuture<T> Process(Func<T> work)
		{
			if (Future.ProduceSourceStack)
				_sourceStack = Environment.StackTrace;
			_state = FutureState.Processing;
			_processed = true;
			ThreadPool.QueueUserWorkItem(_ =>
			{
				T result;
				try
				{
					result = work();
				}
				catch (Exception e)
				{
					SetError(e);
					return;
				}
				SetValue(result);
			});
			return this;
		}

		public void SetValue(T value)
		{
			Value = value;
			Finish(FutureState.Success);
		}

		public void SetError(Exception error)
		{
			Error = error;
			if (_sourceStack != null)
				GLog.Warning("Future failed: " + error.Message, "started at:\n", _sourceStack);
			Finish(FutureState.Error);
		}

		private void Finish(FutureState state)
		{
			List<FutureCallback<T>> toCall = new List<FutureCallback<T>>();
			lock (_lock)
			{
				if (_state == FutureState.Success || _state == FutureState.Error)
					return;
				_state = state;
				toCall.AddRange(state == FutureState.Success ? _onSuccess : _onError);
				toCall.AddRange(_onComplete);
				_onSuccess.Clear();
				_onError.Clear();
				_onComplete.Clear();
			}
			foreach (var callback in toCall)
			{
				if (_processed)
					Dispatcher.InvokeAsync(() => CallGuard.Invoke(() => callback(this)));
				else
					CallGuard.Invoke(() => callback(this));
			}
		}

		public IFuture<T> OnSuccess(FutureCallback<T> callback)
		{
			return Register(callback, _onSuccess, FutureState.Success);
		}

		public IFuture<T> OnError(FutureCallback<T> callback)
		{
			return Register(callback, _onError, FutureState.Error);
		}

		public IFuture<T> OnComplete(FutureCallback<T> callback)
		{
			return Register(callback, _onComplete, null);
		}

		private IFuture<T> Register(FutureCallback<T> callback, List<FutureCallback<T>> list, FutureState? wanted)
		{
			if (callback == null)
				return this;
			bool callNow;
			lock (_lock)
			{
				var finished = _state == FutureState.Success || _state == FutureState.Error;
				callNow = finished && (wanted == null || wanted == _state);
				if (!finished)
					list.Add(callback);
			}
			if (callNow)
				callback(this);
			return this;
		}
	}
}
