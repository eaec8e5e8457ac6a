namespace Tornelia.Stone.Utilities
{
	/// <summary>
	/// Reading and writing single bits of a packed int of flags; bit 0 is the lowest.
	/// </summary>
	public static class BitwiseUtils
	{
		public static bool GetBit(int values, int bit)
		{
			return (values & (1 << bit)) != 0;
		}

		/// <summary>Returns the values with the bit set or cleared.</summary>
		public static int SetBit(int values, int bit, bool value)
		{
			return value ? values | (1 << bit) : values & ~(1 << bit);
		}
	}
}
