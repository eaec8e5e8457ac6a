/*
 * Pairs a list and a long-keyed dictionary of one item type with an update timestamp; holds fields
 * only.
 */
using System.Collections.Generic;

namespace Tornelia.Stone.Network
{
	[System.Serializable]
	public class MultiData<TData>
	{
		public readonly List<TData>       Container     = new List<TData>();
		public readonly Dictionary<long, TData> DictContainer = new Dictionary<long, TData>();
		public          double            UpdateTimestamp;
	}
}
