using System;
using System.Collections;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone
{
	/// <summary>
	/// Waiting for futures from the main thread; in the root namespace so that every framework
	/// and game file under it finds these.
	/// </summary>
	public static class FutureExtensions
	{
		/// <summary>
		/// Lets a coroutine runner wait, frame by frame, until the future has finished, then runs
		/// onDone from that coroutine (on the main thread).
		/// </summary>
		public static void WaitOnMainThread<T>(this IFuture<T> future, ICoroutineRunner runner, Action onDone)
		{
			runner.Run(WaitRoutine(future, onDone));
		}

		/// <summary>
		/// For a coroutine: <c>yield return future.GetYielder();</c> waits until it has finished.
		/// </summary>
		public static IEnumerator GetYielder<T>(this IFuture<T> future)
		{
			while (!future.IsFinished())
				yield return null;
		}

		public static bool IsFinished<T>(this IFuture<T> future)
		{
			return future.State == FutureState.Success || future.State == FutureState.Error;
		}

		private static IEnumerator WaitRoutine<T>(IFuture<T> future, Action onDone)
		{
			while (!future.IsFinished())
				yield return null;
			onDone?.Invoke();
		}
	}
}
