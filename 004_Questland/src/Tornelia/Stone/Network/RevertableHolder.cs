/*
 * Process-wide set of weak references, guarded by one lock, so CleanAll can call Clean on every
 * still-live target that implements IRevertable.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Questland;

namespace Tornelia.Stone.Network
{
	public static class RevertableHolder
	{
		private static readonly HashSet<WeakReference> References = new HashSet<WeakReference>();
		private static readonly object Locker = new object();

		public static void Add(WeakReference weak)
		{
			if (weak == null)
			{
				return;
			}

			lock (Locker)
			{
				References.Add(weak);
			}
		}

		/// <summary>
		/// WeakReference compares by reference, so removal needs the same WeakReference instance
		/// that was added.
		/// </summary>
		public static void Remove(WeakReference weak)
		{
			if (weak == null)
			{
				return;
			}

			lock (Locker)
			{
				References.Remove(weak);
			}
		}

		public static void CleanAll()
		{
			lock (Locker)
			{
				Log.Message(MessageType.Debug, "cleaning all data");
				foreach (var weak in References.Each())
				{
					// Collected targets give null and are skipped, but their entries stay in the
					// set.
					var data = weak.Target;
					(data as IRevertable)?.Clean();
				}
			}
		}
	}
}
