using System;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// Process-wide access to the main-thread dispatcher. <see cref="InitializeOnMainThread"/>
	/// names the calling thread as the main one (work queued before it still runs); until then
	/// the thread that first touched the dispatcher is taken.
	/// </summary>
	public static class Dispatcher
	{
		private static readonly DispatcherImpl _impl = new DispatcherImpl();

		public static void InitializeOnMainThread()
		{
			_impl.TakeCurrentThreadAsMain();
		}

		public static bool IsMainThread
		{
			get { return _impl.IsMainThread; }
		}

		public static void InvokeAsync(Action action)
		{
			_impl.InvokeAsync(action);
		}

		public static void InvokeAsync(Func<object> action, Action<object> onFinish)
		{
			_impl.InvokeAsync(action, onFinish);
		}

		public static void Invoke(Action action)
		{
			_impl.Invoke(action);
		}

		public static void Invoke(Func<object> action, Action<object> onFinish)
		{
			_impl.Invoke(action, onFinish);
		}

		public static void TickOnMainThread()
		{
			_impl.TickOnMainThread();
		}
	}
}
