namespace Questland
{
	public class GuildTreasureDonateRequest
	{
	}
}
