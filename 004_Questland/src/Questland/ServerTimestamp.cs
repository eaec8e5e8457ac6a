namespace Questland
{
	/// <summary>
	/// The server's clock as last reported, moved on by the frame time between reports; zero until
	/// the first report.
	/// </summary>
	public static class ServerTimestamp
	{
		private static double _timestamp;

		public static double Get()
		{
			return _timestamp;
		}

		/// <summary>Takes the server time given by a reply.</summary>
		public static void Update(long serverTimestamp)
		{
			if (serverTimestamp > 0)
			{
				_timestamp = serverTimestamp;
			}
		}

		/// <summary>
		/// Takes the server time of a reply, adding half the connection time the reply needed to
		/// come back.
		/// </summary>
		public static void SyncTimestamp(long serverTimestamp, float connectionDurationSec)
		{
			if (serverTimestamp > 0)
			{
				_timestamp = serverTimestamp + connectionDurationSec * 0.5;
			}
		}

		public static void Tick(double deltaTime, double realtimeSinceStartup)
		{
			if (_timestamp > 0)
			{
				_timestamp += deltaTime;
			}
		}
	}
}
