namespace Questland
{
	public class FlagRegion
	{
	}
}
