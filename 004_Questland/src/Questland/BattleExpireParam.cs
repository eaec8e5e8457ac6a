/*
 * Carries one value: a battle expiry timestamp stored as a double.
 */
namespace Questland
{
	public class BattleExpireParam
	{
		public double ExpireTimestamp;
	}
}
