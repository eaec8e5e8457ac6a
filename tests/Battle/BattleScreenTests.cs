using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Xunit;

namespace GameTests.Battle
{
	/// <summary>
	/// The battle screen as the switcher opens it: the stage's battle begin request answered from
	/// Battle/data, the screen's flow over the parsed battle, its HUD pieces (the game's own
	/// scripts on blank prefabs) wired through the MVC controllers.
	/// </summary>
	[Collection("Battle flow")]
	public class BattleScreenTests
	{
		private static List<IAttackModel> Attacks()
		{
			var info = GameMaster.World.CurrentBattleInfo;
			return Enumerable.Range(0, info.GetAttacksCount()).Select(info.GetAttack).ToList();
		}

		[Theory]
		[InlineData(true, "battlenew/")]
		[InlineData(false, "battle/")]
		public void TheBattleScreenPlaysTheStageFromItsBeginRequestToItsEndRequest(bool testDots, string api)
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.FullAuto, testDots);

				GameSession.RunUntil(() => BattleHud.Frame() && session.Server.Requests.Any(r => r.Path == api + "battleend/"), 30);

				var begin = session.Server.Requests.Single(r => r.Path == api + "battlebegin/").Fields;
				Assert.Equal(new[] { "7", "1", "normal" }, new[] { begin["locationID"], begin["stageNO"], begin["difficulty"] });
				var info = GameMaster.World.CurrentBattleInfo;
				Assert.Equal(BattleResultType.Win, info.Result);
				var end = session.Server.Requests.Single(r => r.Path == api + "battleend/").Fields;
				Assert.Equal("win", end["battleResult"]);
				Assert.Equal(info.Turn.ToString(), end["turnsDone"]);
				// Both waves fell to the hero's moves, computed by part 001's simulator.
				Assert.All(new[] { 2, 3 }, id => Assert.False(info.GetWarrior(id).IsAlive));
				Assert.True(info.GetWarrior(1).HPCurrent < 1000);
				Assert.True(GameSession.RunUntil(() => PopupManager.Instance.IsPopupVisible(PopupType.BattleVictory)));
				// The popup's button (bound by its layout) leaves the battle for the location's stages.
				UnityEngine.Object.FindObjectOfType<QLVictoryPopup>().NextBattle();
				Assert.True(GameSession.RunUntil(() => !GameMaster.Switcher.DuringTransition() && GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.BattleMap));
			}
		}
	}
}
