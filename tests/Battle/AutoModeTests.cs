using System.Linq;
using System.Reflection;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using UnityEngine;
using Xunit;

namespace GameTests.Battle
{
	/// <summary>
	/// At the first decision of a manual stage battle the player taps the auto-mode button; the
	/// battle plays on by itself to its end request, and its HUD keeps the turns.
	/// </summary>
	[Collection("Battle flow")]
	public class AutoModeTests
	{
		private static readonly FieldInfo Waiting = typeof(QLBattleBehaviour).GetField("_waitingForPlayerDecision", BindingFlags.NonPublic | BindingFlags.Instance);
		private static readonly FieldInfo Number = typeof(QLBattleGuiLogNumberBehaviour).GetField("_value", BindingFlags.NonPublic | BindingFlags.Instance);
		private static readonly FieldInfo Slots = typeof(QLBattleGuiCampaignTopBarBehaviour).GetField("_slots", BindingFlags.NonPublic | BindingFlags.Instance);
		private static readonly FieldInfo Stars = typeof(QLBattleGuiCampaignTopBarBehaviour).GetField("_starIcons", BindingFlags.NonPublic | BindingFlags.Instance);

		[Fact]
		public void SwitchedToAutoTheBattlePlaysOnByItself()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				GameplaySettings.IsNewBattleLogEnabled.Set(true);
				BattleHud.Open(BattleAttackMode.Manual, false);
				QLBattleBehaviour screen = null;
				GameSession.WaitFor("the battle waiting for the player's move", () => BattleHud.Frame() && (screen = Object.FindObjectOfType<QLBattleBehaviour>()) != null && (bool)Waiting.GetValue(screen), 60);
				screen.GetComponentInChildren<QLBattleGuiAttackModeBehaviour>().AutoAttackChange();

				GameSession.WaitFor("the battle/battleend/ request", () => BattleHud.Frame() && session.Server.Requests.Any(r => r.Path == "battle/battleend/"), 60);
				var info = GameMaster.World.CurrentBattleInfo;
				var end = session.Server.Requests.Single(r => r.Path == "battle/battleend/").Fields;
				Assert.Equal("win", end["battleResult"]);
				Assert.Equal(BattleAttackMode.FullAuto, GameplaySettings.AutoBattle.Get());
				// Every move after the switch was the automatic one: a move a turn, no pick.
				Assert.Equal(info.Turn, end["battleLog"].Split('.', System.StringSplitOptions.RemoveEmptyEntries).Length);
				Assert.True(info.Turn > 4);
				// The history has a row a turn; the attack numbers showed the hero's and the wolves' blows.
				var history = screen.GetComponentInChildren<QLBattleGuiHistoryBehaviour>(true);
				Assert.Equal(info.Turn, history.GetComponentsInChildren<QLBattleLogTurnSlot>(true).Length);
				Assert.NotEmpty(history.GetComponentsInChildren<QLBattleLogAttackSlot>(true));
				var numbers = screen.GetComponentInChildren<QLBattleGuiAttackNumbersBehaviour>(true).GetComponentsInChildren<QLBattleGuiLogNumberBehaviour>(true)
					.Select(n => ((TMPro.TextMeshProUGUI)Number.GetValue(n)).text).ToList();
				Assert.Contains("100", numbers);
				Assert.Contains("50", numbers);
				// The top bar: a slot a wave, three; past four turns the third star faded.
				var bar = screen.GetComponentInChildren<QLBattleGuiCampaignTopBarBehaviour>(true);
				Assert.Equal(new[] { true, true, true }, ((QLProgressBarSlotBehaviour[])Slots.GetValue(bar)).Select(s => s.gameObject.activeSelf));
				var stars = (System.Collections.Generic.List<UnityEngine.UI.Image>)Stars.GetValue(bar);
				Assert.Equal(Color.white, stars[0].color);
				Assert.Equal(Color.gray, stars[2].color);
			}
		}
	}
}
