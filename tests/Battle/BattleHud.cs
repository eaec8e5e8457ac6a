using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using UnityEngine;

namespace GameTests.Battle
{
	/// <summary>
	/// The battle screen opened on the start program's placeholders (stubs/Start/Placeholders/Battle.cs),
	/// and the art's part while it plays.
	/// </summary>
	public static class BattleHud
	{
		/// <summary>
		/// One frame of the art: while the battle camera travels, its played path reaches the
		/// wave's monsters (the path's event at the monster); a passive's animation, started or stopped,
		/// plays its clip, whose event is the hit.
		/// </summary>
		public static bool Frame()
		{
			foreach (var helper in Resources.FindObjectsOfTypeAll<SpellBehaviourHelper>())
				if (helper.IsPassive && helper.Animator.parameters.Any(p => p.name == "start"))
				{
					helper.Animator.ResetTrigger("start");
					helper.HitEnemy();
				}
			var camera = UnityEngine.Object.FindObjectOfType<BattleCameraBehaviour>();
			if (camera == null || !DistanceEnablerOptimized.DoUpdate) return true;
			foreach (var path in camera.GetComponentsInChildren<CameraPathAnimator>())
			{
				if (Arrived.Contains(path)) continue;
				camera.MonsterEncountered();
				if (!DistanceEnablerOptimized.DoUpdate) Arrived.Add(path);
			}
			return true;
		}

		private static readonly HashSet<CameraPathAnimator> Arrived = new HashSet<CameraPathAnimator>();

		/// <summary>
		/// Opens the battle screen the program's way: the stage's battle scheduled, the switcher
		/// shows the quest battle screen (leaving a battle screen still open first).
		/// </summary>
		public static void Open(BattleAttackMode mode, bool testDots = true)
		{
			Ready(mode, testDots);
			GameMaster.Hero.Activity.ScheduledBattle = new HeroActivity.ScheduledBattleInfo
			{
				LocationID = 7, StageNumber = 1, Mode = BattleMode.Normal, Difficulty = BattleDifficulty.Normal
			};
			GameMaster.Switcher.ShowQuestBattleScreen();
		}

		/// <summary>
		/// The player's battle settings and the loading screen's part, with no battle screen open;
		/// a battle opened next plays from its start.
		/// </summary>
		public static void Ready(BattleAttackMode mode, bool testDots)
		{
			GameplaySettings.TestDots.Set(testDots);
			GameplaySettings.AutoBattle.Set(mode);
			// The loading screen's part: the asset list that the static data names is fetched.
			GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);
			var listed = false;
			GameMaster.Resources.DownloadAssetsList(ok => listed = true, Tornelia.Stone.Utils.Settings.Instance.NewAssetsCRC.Get());
			GameSession.WaitFor("the asset list", () => listed);
			GameSession.WaitFor("the screen switch to end", () => !GameMaster.Switcher.DuringTransition());
			if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Battle || GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.BattleMap)
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
				GameSession.WaitFor("the empty screen", () => !GameMaster.Switcher.DuringTransition());
			}
			Arrived.Clear();
		}
	}
}
