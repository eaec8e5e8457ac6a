using Questland;
using Xunit;

namespace Heroes.Tests
{
	/// <summary>
	/// A running forge action: a gem given makes it a magic extraction, none a research.
	/// </summary>
	public class ForgeActionTests
	{
		[Theory]
		[InlineData(7, ForgeActionType.MagicExtraction)]
		[InlineData(0, ForgeActionType.Research)]
		[InlineData(-1, ForgeActionType.Research)]
		public void TheGemDecidesWhatTheActionDoes(int gemID, ForgeActionType expected)
		{
			var action = new ForgeAction(3, 120, gemID);

			Assert.Equal(expected, action.ActionType);
			Assert.Equal(120, action.TimeLeftSec);
		}
	}
}
