using System.Linq;
using Tornelia.Questland.Battle;
using Xunit;

namespace GameTests.Battle
{
	public class BattleFlowTests
	{
		[Fact]
		public void ABattlePlaysFromItsInfoToItsResult()
		{
			var run = new BattleRun();

			var result = run.Play();

			Assert.Equal(BattleResultType.Win, result);
			Assert.Single(run.Finished);
			Assert.Equal(BattleResultType.Win, run.Info.Result);
			Assert.False(run.Warrior(2).IsAlive);
			Assert.False(run.Warrior(3).IsAlive);
			Assert.True(run.Warrior(1).IsAlive);
			Assert.True(run.Warrior(1).HPCurrent < 1000);
		}
	}
}
