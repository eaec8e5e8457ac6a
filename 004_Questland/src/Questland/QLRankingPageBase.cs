namespace Questland
{
	public class QLRankingPageBase
	{
	}
}
