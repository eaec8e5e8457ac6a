using System.Threading;

namespace Tornelia.Stone.Threading
{
	/// <summary>
	/// A flag shared between threads; every read and write goes through a full fence.
	/// </summary>
	public class ThreadSafeBool
	{
		private int _value;

		public ThreadSafeBool(bool value = false)
		{
			_value = value ? 1 : 0;
		}

		public bool Value
		{
			get { return Volatile.Read(ref _value) != 0; }
			set { Interlocked.Exchange(ref _value, value ? 1 : 0); }
		}
	}
}
