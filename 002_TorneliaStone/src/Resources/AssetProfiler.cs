using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Tornelia.Stone.Resources
{
	/// <summary>
	/// While <see cref="Enabled"/>, keeps a timeline per graphics id of what happened to its
	/// bundle (requested, queued, loaded…), with milliseconds since the first mark.
	/// </summary>
	public static class AssetProfiler
	{
		public static bool Enabled;

		private static readonly Stopwatch Clock = Stopwatch.StartNew();
		private static readonly Dictionary<int, List<KeyValuePair<double, string>>> Marks = new Dictionary<int, List<KeyValuePair<double, string>>>();

		public static void Mark(int graphicsId, string message)
		{
			if (!Enabled)
				return;
			lock (Marks)
			{
				if (!Marks.TryGetValue(graphicsId, out var list))
					Marks[graphicsId] = list = new List<KeyValuePair<double, string>>();
				list.Add(new KeyValuePair<double, string>(Clock.Elapsed.TotalMilliseconds, message));
			}
		}

		public static string GetReport(int graphicsId)
		{
			lock (Marks)
			{
				if (!Marks.TryGetValue(graphicsId, out var list) || list.Count == 0)
					return string.Empty;
				var sb = new StringBuilder("ASSET " + graphicsId + "\n");
				var start = list[0].Key;
				foreach (var mark in list)
					sb.AppendFormat("    {0:F1} ms {1}\n", mark.Key - start, mark.Value);
				return sb.ToString();
			}
		}

		public static void Clear()
		{
			lock (Marks)
				Marks.Clear();
		}
	}
}
