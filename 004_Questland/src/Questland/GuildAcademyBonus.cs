namespace Questland
{
	public class GuildAcademyBonus
	{
	}
}
