using System;

namespace Tornelia.Stone.Utils
{
	/// <summary>
	/// Runs a callback so that an exception thrown inside it is logged instead of breaking the
	/// caller's own work (a queue, a loop over listeners, a coroutine).
	/// </summary>
	public static class CallGuard
	{
		/// <returns>false when the callback threw; true when it ran or was null.</returns>
		public static bool Invoke(Action action)
		{
			if (action == null)
				return true;
			try
			{
				action();
				return true;
			}
			catch (Exception e)
			{
				Report(e);
				return false;
			}
		}

		public static bool Invoke<T>(Action<T> action, T argument)
		{
			return action == null || Invoke(() => action(argument));
		}

		public static bool Invoke<T1, T2>(Action<T1, T2> action, T1 first, T2 second)
		{
			return action == null || Invoke(() => action(first, second));
		}

		private static void Report(Exception e)
		{
			GLog.Error("Exception in guarded callback: " + e.Message, e.ToString());
		}
	}
}
