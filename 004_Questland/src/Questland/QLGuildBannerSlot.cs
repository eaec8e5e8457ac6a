namespace Questland
{
	public class QLGuildBannerSlot
	{
	}
}
