/*
 * Stops a stopwatch and logs the elapsed time in seconds, with at most two decimals, under a
 * section name.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;

namespace Questland
{
	public static class StopwatchExtensions
	{
		public static void StopAndPrintResult(this Stopwatch stopwatch, string sectionName)
		{
			stopwatch.Stop();
			Debug.Log($"{sectionName} took " + stopwatch.Elapsed.TotalSeconds.ToString("0.##") + " seconds");
		}
	}
}
