using Tornelia.Stone.Utils;

namespace Questland
{
	/// <summary>The game's clock (Timer's frame timestamp) given to the framework as its timestamp source.</summary>
	public class TimestampGenerator : ITimestampGenerator
	{
		public static readonly TimestampGenerator Instance = new TimestampGenerator();

		public double GetTimestamp()
		{
			return Timer.Timestamp();
		}
	}

	/// <summary>
	/// A timestamp source that needs no game state: the device's clock in Unix seconds. Used for
	/// the file storages made before the game is set up.
	/// </summary>
	public class TimestampGeneratorMock : ITimestampGenerator
	{
		public double GetTimestamp()
		{
			return (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
		}
	}
}
