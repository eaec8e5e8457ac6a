using System.Threading;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// A counter shared between threads. Note that <c>x.Value += n</c> is a read followed by a
	/// write, not one atomic step; use <see cref="Add"/> where two threads may add at once.
	/// </summary>
	public class ThreadSafeLong
	{
		private long _value;

		public long Value
		{
			get { return Interlocked.Read(ref _value); }
			set { Interlocked.Exchange(ref _value, value); }
		}

		public long Add(long amount)
		{
			return Interlocked.Add(ref _value, amount);
		}
	}
}
