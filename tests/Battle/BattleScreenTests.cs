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

				{
					var panel = UnityEngine.Object.FindObjectOfType<QLBattleBehaviour>();
					var flow = (BattleFlow)typeof(QLBattleBehaviour).GetField("BattleFlow", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(panel);
					var sc = typeof(BattleFlow).GetProperty("Scenario", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(flow);
					foreach (var f in sc.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
						System.Console.WriteLine("DBG " + f.Name + " = " + f.GetValue(sc) + " " + (f.GetValue(sc) is System.Collections.ICollection c ? c.Count : -1));
					foreach (var h in UnityEngine.Object.FindObjectsOfType<HeroCameraBehaviour>()) System.Console.WriteLine("DBG hero cam " + h.name + " " + h.gameObject.activeInHierarchy);
					var hw = flow.BattleInfo().GetWarrior(1);
					var ev = typeof(Warrior).GetField("OnAttacked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hw) as System.Delegate;
					System.Console.WriteLine("DBG hero listeners " + (ev == null ? "null" : string.Join(",", ev.GetInvocationList().Select(d => d.Target?.GetType().Name))));
					System.Console.WriteLine("DBG idx " + sc.GetType().GetProperty("CurrentAttackIndex").GetValue(sc) + " count " + flow.BattleInfo().GetAttacksCount() + " wave " + flow.CurrentWave);
					for (int k = 0; k < flow.BattleInfo().GetAttacksCount(); k++) { var a = flow.BattleInfo().GetAttack(k); System.Console.WriteLine("DBG att " + k + " " + a.Type + " " + a.GetAttacker().ID + " turn " + a.Turn); }
				}
				var begin = session.Server.Requests.Single(r => r.Path == api + "battlebegin/").Fields;
				Assert.Equal(new[] { "7", "1", "normal" }, new[] { begin["locationID"], begin["stageNO"], begin["difficulty"] });
				var info = GameMaster.World.CurrentBattleInfo;
				Assert.Equal(BattleResultType.Win, info.Result);
				var end = session.Server.Requests.Single(r => r.Path == api + "battleend/").Fields;
				Assert.Equal("win", end["battleResult"]);
			}
		}
	}
}
