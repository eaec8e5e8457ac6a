namespace Questland
{
	public class GuildBannerPartBehaviour
	{
	}
}
