namespace Questland
{
	public class QLGuildBannerAvatarBehaviour
	{
	}
}
