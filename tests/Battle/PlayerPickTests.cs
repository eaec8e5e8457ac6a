using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using UnityEngine;
using Xunit;

namespace GameTests.Battle
{
	/// <summary>
	/// Without test dots the player picks a skill on the hero panel's spell button and an enemy on
	/// its marker; the hero plays them and the battle end request's log holds them.
	/// </summary>
	[Collection("Battle flow")]
	public class PlayerPickTests
	{
		private static readonly FieldInfo Waiting = typeof(QLBattleBehaviour).GetField("_waitingForPlayerDecision", BindingFlags.NonPublic | BindingFlags.Instance);
		private static readonly FieldInfo ButtonSpell = typeof(QLSpellButtonBehaviour).GetField("_spell", BindingFlags.NonPublic | BindingFlags.Instance);
		private static readonly FieldInfo MarkerShown = typeof(QLBattleGuiEnemyTapMarkerBehaviour).GetField("_marker", BindingFlags.NonPublic | BindingFlags.Instance);
		private static readonly FieldInfo MarkerWarrior = typeof(QLBattleGuiEnemyTapMarkerBehaviour).GetField("_warrior", BindingFlags.NonPublic | BindingFlags.Instance);

		[Fact]
		public void WithoutTestDotsTheHeroPlaysThePickedSkillAtThePickedEnemy()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.Manual, false);
				var picks = new List<string>();
				// Each decision: the player picks the hero's spell 301 on its button, then taps the
				// marker over the wave's last living enemy.
				while (GameSession.RunUntil(() => BattleHud.Frame() && (session.Server.Requests.Any(r => r.Path == "battle/battleend/")
					|| Object.FindObjectOfType<QLBattleBehaviour>() is { } screen && (bool)Waiting.GetValue(screen)), 30)
					&& !session.Server.Requests.Any(r => r.Path == "battle/battleend/"))
				{
					Object.FindObjectsOfType<QLSpellButtonBehaviour>().Single(b => ButtonSpell.GetValue(b) is ISpellModel s && s.Stats.ID == 301).Select();
					var marker = Object.FindObjectsOfType<QLBattleGuiEnemyTapMarkerBehaviour>().Where(m => ((RectTransform)MarkerShown.GetValue(m)).gameObject.activeSelf).OrderBy(m => ((IWarriorModel)MarkerWarrior.GetValue(m)).InitialStats.Position).Last();
					marker.Tapped();
					picks.Add("301-" + ((IWarriorModel)MarkerWarrior.GetValue(marker)).InitialStats.Position);
				}

				// The sent log holds the picked skill and enemy, one a move; the first is the wave's second enemy.
				var end = session.Server.Requests.Single(r => r.Path == "battle/battleend/").Fields;
				Assert.Equal("win", end["battleResult"]);
				Assert.Equal(picks, end["battleLog"].Split('.', System.StringSplitOptions.RemoveEmptyEntries));
				Assert.Equal("301-2", picks[0]);
			}
		}
	}
}
