/*
 * Request to user/statistics/ that reports, through ChangesHeroStats, that it changes hero stats.
 */
namespace Questland
{
	using Tornelia.Stone.Network;
	
	public class UserStatisticsRequest : HTTPRequest
	{
		public UserStatisticsRequest() { }

		public override string URL()
		{
			return "user/statistics/";
		}

		public override bool ChangesHeroStats()
		{
			return true;
		}
	}
}
