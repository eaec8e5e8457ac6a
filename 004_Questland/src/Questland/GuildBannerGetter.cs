namespace Questland
{
	public class GuildBannerGetter
	{
	}
}
