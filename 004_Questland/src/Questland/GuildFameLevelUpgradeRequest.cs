namespace Questland
{
	public class GuildFameLevelUpgradeRequest
	{
	}
}
