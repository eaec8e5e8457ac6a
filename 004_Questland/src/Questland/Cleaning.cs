/*
 * Holds three IResourceCleaner implementations created once in the static constructor. It exposes
 * one of them as CleanerInstance, heavy by default, and switches it by ResourceCleaningType, with
 * unknown values falling back to heavy. It also keeps a time-limited suppression flag:
 * SuppressCleaning stamps the time, and IsCleaningSuppressed reports true until ResumeCleaning is
 * called or SUPPRESS_CLEANING_TIMEOUT has passed. GetUnloadFrequency picks a platform-specific
 * value by device memory efficiency.
 */
#region

using System;
using Tornelia.Stone;

#endregion

namespace Questland
{
	public static class Cleaning
	{
		private static readonly ResourceCleanerHeavy _heavyCleaner;
		private static readonly ResourceCleanerLight _lightCleaner;
		private static readonly ResourceCleanerEmpty _emptyCleaner;

		private const float SUPPRESS_CLEANING_TIMEOUT = 10f;

		private static bool _suppressCleaning;
		private static double _suppressCleaningTimestamp;

		static Cleaning()
		{
			using (Tornelia.Stone.FlowProfiler.Flows.GetInitProfiler().Region("static Cleaning ctor"))
			{
				_heavyCleaner = new ResourceCleanerHeavy();
				_lightCleaner = new ResourceCleanerLight();
				_emptyCleaner = new ResourceCleanerEmpty();
				CleanerInstance = _heavyCleaner;
			}
		}

		public static IResourceCleaner CleanerInstance { get; private set; }

		public static void SwitchCleanerImplementation(ResourceCleaningType type)
		{
			switch (type)
			{
				case ResourceCleaningType.Heavy:
					CleanerInstance = _heavyCleaner;
					break;
				case ResourceCleaningType.Light:
					CleanerInstance = _lightCleaner;
					break;
				case ResourceCleaningType.Empty:
					CleanerInstance = _emptyCleaner;
					break;
				default:
					GLog.Warning("Unknown cleaner type. Using Heavy");
					CleanerInstance = _heavyCleaner;
					break;
			}
		}

		public static bool IsCleaningSuppressed()
		{
			if (!_suppressCleaning)
				return false;

			// Math.Abs makes a timestamp that moved backwards count as elapsed time too. When the
			// timeout has passed, the flag is cleared here rather than by a timer.
			double timeDelta = Math.Abs(Timer.Timestamp() - _suppressCleaningTimestamp);
			if (timeDelta > SUPPRESS_CLEANING_TIMEOUT)
			{
				_suppressCleaning = false;
				return false;
			}

			return true;
		}

		public static void SuppressCleaning()
		{
			// Repeated calls while already suppressed keep the first timestamp, so they do not
			// extend the window.
			if (!_suppressCleaning)
			{
				_suppressCleaning = true;
				_suppressCleaningTimestamp = Timer.Timestamp();
			}
		}

		public static void ResumeCleaning()
		{
			_suppressCleaning = false;
		}

		public static void LogClean(string message)
		{
			GLog.Info("[CLEAN] ", message);
		}

		public static int GetUnloadFrequency()
		{
			// Expects exactly three entries ordered Low, Medium, High. For example, {3, 2, 1} on a
			// High device returns 1; any other length returns 1.
			int[] frequencies = Device.Platform == Platform.iOS ? GameMaster.Flags.UnloadFrequencyIos : GameMaster.Flags.UnloadFrequencyAndroid;

			if (frequencies.Length != 3)
			{
				GLog.Warning("Unload frequencies value is invalid! Using '1' as fallback");
				return 1;
			}

			switch (Device.GetMemoryEfficiency())
			{
				case Device.MemoryEfficiency.Low:
					return frequencies[0];
				case Device.MemoryEfficiency.Medium:
					return frequencies[1];
				case Device.MemoryEfficiency.High:
					return frequencies[2];
				default:
					return frequencies[1];
			}
		}
	}
}
