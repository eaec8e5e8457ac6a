/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Questland
{
	public class StatCost
	{
		#region constructors

		public StatCost()
		{
		}
		#endregion constructors
	}
}
