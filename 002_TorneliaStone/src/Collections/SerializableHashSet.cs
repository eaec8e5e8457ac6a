using System.Collections.Generic;

namespace Tornelia.Stone.Collections
{
	/// <summary>
	/// A set that settings and reports store as a JSON array of its items.
	/// </summary>
	public class SerializableHashSet<T> : HashSet<T>
	{
		public SerializableHashSet()
		{
		}

		public SerializableHashSet(IEnumerable<T> items) : base(items)
		{
		}
	}
}
