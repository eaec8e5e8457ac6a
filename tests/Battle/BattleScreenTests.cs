using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using UnityEngine;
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
		[InlineData(true, "battlenew/", "Battle/data")]
		[InlineData(false, "battle/", "Battle/data")]
		[InlineData(false, "battle/", "Battle/data/defeat")]
		public void TheBattleScreenPlaysTheStageFromItsBeginRequestToItsEndRequest(bool testDots, string api, string data)
		{
			using (var session = new GameSession(data))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.FullAuto, testDots);
				// As the level loads, each enemy's object is the monster that its graphic's bundle names.
				GameSession.WaitFor("the enemies' monsters", () => BattleHud.Frame() && GameMaster.World.CurrentBattleInfo is { } loading && loading.GetAllDefenders()
					.All(d => d.CustomData is WarriorCustomData c && c.GameObject != null && c.GameObject.name.StartsWith(d.InitialStats.Name)));

				GameSession.WaitFor("the " + api + "battleend/ request", () => BattleHud.Frame() && session.Server.Requests.Any(r => r.Path == api + "battleend/"), 60);

				var begin = session.Server.Requests.Single(r => r.Path == api + "battlebegin/").Fields;
				Assert.Equal(new[] { "7", "1", "normal" }, new[] { begin["locationID"], begin["stageNO"], begin["difficulty"] });
				var info = GameMaster.World.CurrentBattleInfo;
				var end = session.Server.Requests.Single(r => r.Path == api + "battleend/").Fields;
				Assert.Equal(info.Turn.ToString(), end["turnsDone"]);
				if (data == "Battle/data/defeat")
				{
					// The wave's blows felled the hero: the defeat popup opens.
					Assert.Equal(BattleResultType.Lost, info.Result);
					Assert.Equal("lost", end["battleResult"]);
					Assert.False(info.GetWarrior(1).IsAlive);
					GameSession.WaitFor("the defeat popup", () => PopupManager.Instance.IsPopupVisible(PopupType.BattleDefeat));
					return;
				}
				Assert.Equal(BattleResultType.Win, info.Result);
				Assert.Equal("win", end["battleResult"]);
				// Every wave fell to the hero's moves, computed by part 001's simulator.
				Assert.All(info.GetAllDefenders().Select(d => d.InitialStats.ID), id => Assert.False(info.GetWarrior(id).IsAlive));
				Assert.True(info.GetWarrior(1).HPCurrent < 1000);
				GameSession.WaitFor("the victory popup", () => PopupManager.Instance.IsPopupVisible(PopupType.BattleVictory));
				// The popup's button (bound by its layout) leaves the battle for the location's stages.
				UnityEngine.Object.FindObjectOfType<QLVictoryPopup>().NextBattle();
				GameSession.WaitFor("the battle map", () => !GameMaster.Switcher.DuringTransition() && GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.BattleMap);
			}
		}
	
		private static readonly System.Reflection.FieldInfo PassiveTold =
			typeof(QLBattleGuiPassiveBehaviour).GetField("_args", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		private static readonly System.Reflection.FieldInfo SpellAt =
			typeof(SpellBehaviour).GetField("EnemyData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

		[Theory]
		[InlineData(true, "battlenew/")]
		[InlineData(false, "battle/")]
		public void TheViewsAreToldOfEachAttackPassiveAndSpell(bool testDots, string api)
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.FullAuto, testDots);
				GameSession.WaitFor("the " + api + "battleend/ request", () => BattleHud.Frame() && session.Server.Requests.Any(r => r.Path == api + "battleend/"), 60);

				var info = GameMaster.World.CurrentBattleInfo;
				// Each monster's Spine body was told of its attacks and of the hits it took, the last its death.
				var bodies = UnityEngine.Object.FindObjectsOfType<SpineEnemyBehaviour>();
				Assert.Equal(info.GetAllDefenders().Count, bodies.Length);
				Assert.All(bodies, b => Assert.Equal("death", b.GetComponentInChildren<SkeletonAnimation>(true).AnimationName));
				// The hero's spells played at the monsters they struck.
				Assert.Contains(Resources.FindObjectsOfTypeAll<SpellBehaviour>(), s => SpellAt.GetValue(s) is WarriorCustomData at && bodies.Contains(at.GameObject.GetComponent<SpineEnemyBehaviour>()));
				// The hero's healing spell raised her attack for three turns, the Bear's blow its own for
				// two: each one's row of passives shows the icon; under test dots the passive's animation
				// played at the hero and at the Bear's monster.
				var rows = Resources.FindObjectsOfTypeAll<QLBattleGuiPassiveBehaviour>().Where(row => PassiveTold.GetValue(row) != null).ToList();
				Assert.Equal(new[] { 1, 3 }, rows.Select(row => ((PassiveEventArgs)PassiveTold.GetValue(row)).Warrior.InitialStats.ID).OrderBy(id => id));
				Assert.All(rows, row => Assert.NotEmpty(row.GetComponentsInChildren<QLPassiveIconBehaviour>(true)));
				if (!testDots) return;
				var played = Resources.FindObjectsOfTypeAll<SpellBehaviourHelper>().Where(h => h.PassiveArgs != null).ToList();
				Assert.Contains(played, h => h.PassiveArgs.Warrior.InitialStats.ID == 1 && h.PositioningObject.parent.GetComponent<HeroCameraBehaviour>() != null);
				Assert.Contains(played, h => h.PassiveArgs.Warrior.InitialStats.ID == 3 && h.PositioningObject.parent.GetComponent<SpineEnemyBehaviour>() != null);
			}
		}

		private static readonly System.Reflection.FieldInfo SelectionWarrior =
			typeof(QLBattleGuiEnemySelectionBehaviour).GetField("_warrior", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

		[Fact]
		public void ThePlayersChosenTargetIsSentInTheBattleLog()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.Manual, true);
				var positions = new List<int>();
				BattleDotsGridBehaviour grid = null;
				// Each decision: the player taps the wave's last living enemy, then a dot of the board.
				while (GameSession.RunUntil(() => BattleHud.Frame() && (session.Server.Requests.Any(r => r.Path == "battlenew/battleend/")
					|| ((grid = UnityEngine.Object.FindObjectOfType<BattleDotsGridBehaviour>()) != null && grid.MovesEnabled)), 30)
					&& !session.Server.Requests.Any(r => r.Path == "battlenew/battleend/"))
				{
					var target = UnityEngine.Object.FindObjectsOfType<QLBattleGuiEnemySelectionBehaviour>()
						.Where(s => s.gameObject.activeInHierarchy && SelectionWarrior.GetValue(s) is IWarriorModel w && w.IsAlive)
						.OrderBy(s => ((IWarriorModel)SelectionWarrior.GetValue(s)).InitialStats.Position).Last();
					target.Tapped();
					positions.Add(((IWarriorModel)SelectionWarrior.GetValue(target)).InitialStats.Position);
					var dot = grid.GetComponentsInChildren<BattleDotDragBehaviour>().First();
					var tap = new UnityEngine.EventSystems.PointerEventData(null);
					dot.OnPointerDown(tap);
					dot.OnPointerUp(tap);
					GameSession.WaitFor("the move to start", () => !grid.MovesEnabled);
				}

				var end = session.Server.Requests.Single(r => r.Path == "battlenew/battleend/").Fields;
				Assert.Equal("win", end["battleResult"]);
				// merged dots - the chosen enemy's position - the skill, one a move; the first chosen is no wave's first.
				var moves = end["battleLog"].Split('.', System.StringSplitOptions.RemoveEmptyEntries);
				Assert.Equal(positions, moves.Take(positions.Count).Select(m => int.Parse(m.Split('-')[1])));
				Assert.NotEqual(1, positions[0]);
			}
		}
	
		/// <summary>
		/// After a won and after a lost stage the result popup's battle log button opens the log
		/// the setting chooses, replayed from the battle's start to the same result: its rows.
		/// </summary>
		[Theory]
		[InlineData(true, "Battle/data")]
		[InlineData(false, "Battle/data")]
		[InlineData(true, "Battle/data/defeat")]
		[InlineData(false, "Battle/data/defeat")]
		public void TheResultPopupsBattleLogButtonOpensTheLogReplayedToTheSameResult(bool newLog, string data)
		{
			using (var session = new GameSession(data))
			{
				session.Send(new ClientInitRequest());
				GameplaySettings.IsNewBattleLogEnabled.Set(newLog);
				BattleHud.Open(BattleAttackMode.FullAuto, false);
				var won = data == "Battle/data";
				GameSession.WaitFor("the result popup", () => BattleHud.Frame()
					&& PopupManager.Instance.IsPopupVisible(won ? PopupType.BattleVictory : PopupType.BattleDefeat), 60);
				var info = GameMaster.World.CurrentBattleInfo;
				var result = info.Result;
				var hp = info.GetAllWarriors().Select(w => w.HPCurrent).ToList();
				var hits = Attacks().Select(a => a.ID).ToList();

				if (won) UnityEngine.Object.FindObjectOfType<QLVictoryPopup>().ShowBattleLog();
				else UnityEngine.Object.FindObjectOfType<QLBattleDefeatPopupBehaviour>().OnClickBattleLog();
				var log = newLog ? PopupType.BattleLogNew : PopupType.BattleLog;
				GameSession.WaitFor("the battle log popup", () => PopupManager.Instance.IsPopupVisible(log));

				Assert.Equal(won ? BattleResultType.Win : BattleResultType.Lost, result);
				Assert.Equal(result, info.Result);
				Assert.Equal(hp, info.GetAllWarriors().Select(w => w.HPCurrent).ToList());
				Assert.Equal(hits, Attacks().Select(a => a.ID).ToList());
				// The log's rows, one a replayed attack.
				GameSession.WaitFor("the log's rows", () => newLog
					? UnityEngine.Object.FindObjectOfType<QLBattleLogNewPopupBehaviour>().GetComponentsInChildren<QLBattleLogAttackSlot>().Any()
					: UnityEngine.Object.FindObjectOfType<QLBattleLogPopupBehaviour>().GetComponentsInChildren<QLBattleLogSlotBehaviour>().Any());
			}
		}

		/// <summary>
		/// A stage chosen on the battle map: the location's stage list, the stage's slot opens its
		/// info, whose fight button starts the stage's battle, which plays its three waves to its victory.
		/// </summary>
		[Fact]
		public void AStageChosenFromTheBattleMapPlaysToItsVictory()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Ready(BattleAttackMode.FullAuto, false);
				var energy = GameMaster.Hero.Stats.Energy;
				// On the battle map the player taps the location's button, which opens its stage list,
				// then the stage, then the fight button of its info.
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BattleMap);
				var location = GameMaster.World.BattleLocations.GetLocationById(7).Type;
				QLBattleButtonBehaviour button = null;
				GameSession.WaitFor("the location's button", () => !GameMaster.Switcher.DuringTransition() && (button = UnityEngine.Object.FindObjectsOfType<QLBattleButtonBehaviour>()
					.FirstOrDefault(b => b.gameObject.activeInHierarchy && Equals(typeof(QLBattleButtonBehaviour).GetField("_locationType", System.Reflection.BindingFlags.NonPublic
					| System.Reflection.BindingFlags.Instance).GetValue(b), location))) != null);
				button.ButtonSelected();
				QLStageSlotBehaviour stage = null;
				GameSession.WaitFor("the stage list", () => PopupManager.Instance.IsPopupVisible(PopupType.BattleStages)
					&& (stage = UnityEngine.Object.FindObjectOfType<QLStageSlotBehaviour>()) != null);
				// The player reads the list a moment (its rewards' particles join the popup after five frames).
				for (int i = 0; i < 10; i++) EngineLoop.RunFrame();
				stage.ShowStageInfo();
				QLStageSlotBigBehaviour info = null;
				GameSession.WaitFor("the stage info", () => PopupManager.Instance.IsPopupVisible(PopupType.BattleStageInfo)
					&& (info = UnityEngine.Object.FindObjectOfType<QLStageSlotBigBehaviour>()) != null);
				info.StartBattle();

				// Its own battle, of three waves, ends: its end request goes out as its victory popup opens.
				GameSession.WaitFor("the battle/battleend/ request and the victory popup", () => BattleHud.Frame() && session.Server.Requests.Any(r => r.Path == "battle/battleend/")
					&& PopupManager.Instance.IsPopupVisible(PopupType.BattleVictory), 60);
				Assert.Equal(3, GameMaster.World.CurrentBattleInfo.DefenderWavesCount);
				var begin = session.Server.Requests.Single(r => r.Path == "battle/battlebegin/").Fields;
				Assert.Equal(new[] { "7", "1", "normal" }, new[] { begin["locationID"], begin["stageNO"], begin["difficulty"] });
				Assert.Equal("win", session.Server.Requests.Single(r => r.Path == "battle/battleend/").Fields["battleResult"]);
				Assert.Equal(energy - 5, GameMaster.Hero.Stats.Energy);
			}
		}

		[Fact]
		public void TheBattleRecreatedFromItsReplayDataEndsTheSame()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.FullAuto, false);
				GameSession.WaitFor("the battle/battleend/ request", () => BattleHud.Frame() && session.Server.Requests.Any(r => r.Path == "battle/battleend/"), 60);
				var played = GameMaster.World.CurrentBattleInfo;
				var hp = played.GetAllWarriors().Select(w => w.HPCurrent).ToList();
				var turns = played.Turn;

				// The battle's replay data, as stored when it ended, recreates it on the battle screen.
				var data = BattlePlayerLog.GetBattleInfoDebug(played);
				var info = new BattleReplay().Generate(data);
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
				GameSession.WaitFor("the empty screen", () => !GameMaster.Switcher.DuringTransition());
				GameMaster.World.CurrentBattleInfo = info;
				QLBattleBehaviour.IsRecreatingBattle = true;
				BattleHud.Open(BattleAttackMode.FullAuto, false);
				GameSession.WaitFor("the replayed battle's result", () => BattleHud.Frame() && info.Result != BattleResultType.UnknownYet, 60);

				Assert.Equal(BattleResultType.Win, info.Result);
				Assert.Equal(turns, info.Turn);
				// The last blow's health lands as its hit plays.
				GameSession.WaitFor("the last blow's health", () => BattleHud.Frame() && info.GetAllWarriors().Select(w => w.HPCurrent).SequenceEqual(hp));
				Assert.Single(session.Server.Requests, r => r.Path == "battle/battlebegin/");
			}
		}

		private static readonly System.Reflection.FieldInfo Shaking =
			typeof(BattleCameraBehaviour).GetField("_wasShaking", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

		// Two blows that hurt the hero, the second while the first still shakes the camera: once
		// the shaking ends the camera stands where it stood before the first.
		[Fact]
		public void TheCameraShakenByTwoBlowsInARowComesBackToItsPlace()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.FullAuto, false);
				GameSession.WaitFor("the battle/battleend/ request", () => BattleHud.Frame() && session.Server.Requests.Any(r => r.Path == "battle/battleend/"), 60);
				var camera = UnityEngine.Object.FindObjectOfType<BattleCameraBehaviour>();
				GameSession.WaitFor("the battle's last shake to end", () => !(bool)Shaking.GetValue(camera));
				var place = camera.transform.position;
				var hero = GameMaster.World.CurrentBattleInfo.GetWarrior(1);
				var blows = Attacks().Where(a => (a.Type == AttackType.Melee || a.Type == AttackType.Spell) && a.GetDefender(1) is { DamageAcquired: > 0 }).Take(2).ToList();
				Assert.Equal(2, blows.Count);
				foreach (var blow in blows)
				{
					camera.HandleDefense(null, new WarriorEventArgs(null, hero, blow));
					EngineLoop.RunFrame();
				}
				Assert.True((bool)Shaking.GetValue(camera));
				GameSession.WaitFor("the shake to end", () => !(bool)Shaking.GetValue(camera));
				Assert.Equal(place, camera.transform.position);
			}
		}

		// In battle, pressing the hero's intensity area shows the intensity's tooltip; with no
		// finger left on the screen the tooltip closes itself.
		[Fact]
		public void TheIntensityAreaShowsItsTooltipWhilePressed()
		{
			using (var session = new GameSession("Battle/data"))
			{
				session.Send(new ClientInitRequest());
				BattleHud.Open(BattleAttackMode.Manual, false);
				QLIntensityInfoBehaviour area = null;
				GameSession.WaitFor("the intensity area", () => (area = Object.FindObjectOfType<QLIntensityInfoBehaviour>()) != null);
				var opened = false;
				GameEventsManager.GameEventDelegate onOpened = e => opened |= (PopupType)e.Parameter == PopupType.IntensityInfo;
				GameMaster.Events.AddDelegate(GameEventType.PopupOpened, onOpened);
				try
				{
					area.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));

					GameSession.WaitFor("the intensity tooltip", () => opened);
					GameSession.WaitFor("the tooltip to close itself", () => !PopupManager.Instance.IsPopupVisible(PopupType.IntensityInfo));
				}
				finally
				{
					GameMaster.Events.RemoveDelegate(GameEventType.PopupOpened, onOpened);
				}
			}
		}
	}
}
