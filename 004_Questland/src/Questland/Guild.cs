namespace Questland
{
	public class Guild
	{
	}
}
