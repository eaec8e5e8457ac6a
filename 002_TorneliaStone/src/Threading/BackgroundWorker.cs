using System;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// Runs work on a pool thread through <see cref="Future"/>.
	/// </summary>
	public class BackgroundWorker : IBackgroundWorker
	{
		public void ExecuteOnBackgroundThread(Action action)
		{
			Future.Process(action);
		}
	}
}
