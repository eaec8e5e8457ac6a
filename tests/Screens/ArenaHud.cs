using System.Collections.Generic;
using System.Linq;
using GameTests.Battle;
using Tornelia.Questland.Battle;
using Questland;
using UnityEngine;

namespace Screens.Tests
{
	/// <summary>
	/// The arena battle screen's blank prefab with the game's own scripts: the battle HUD of the
	/// battle screen, the PvP presentation as the loading overlay, the enemy hero's piece.
	/// </summary>
	internal static class ArenaHud
	{
		/// <summary>The heroes' blank bodies (the player's and the opponent's), before the hero's body loads.</summary>
		public static void Bodies()
		{
			foreach (var gender in new[] { "Female", "Male" })
				Prefabs.Register("Heroes/Bodies/Human_" + gender + "_Warrior", typeof(SpineBodyBehaviour));
		}

		public static void Register()
		{
			// The player's setting: the battle plays itself.
			GameplaySettings.AutoBattle.Set(BattleAttackMode.FullAuto);
			GameplaySettings.TestDots.Set(false);
			BattleHud.Register();
			var panel = Prefabs.Register("UUI/Panels/UUIArenaBattlePanel", typeof(QLArenaBattleBehaviour));
			ScreensWorld.Wire(panel.GetComponent<QLArenaBattleBehaviour>(), "DownloadScreenTemplate",
				Prefabs.Create(typeof(PvpBattlePresentationAndDownloadBehaviour)));
			ScreensWorld.Wire(panel.GetComponent<QLArenaBattleBehaviour>(), "_heroEnemyTemplate", Prefabs.Create(typeof(EnemyHeroBehaviour)));
			Prefabs.Register("MixedGraphics/uuibattlegui_arenaenemy/UUIBattleGUI_ArenaEnemy", typeof(RectTransform));
		}

		/// <summary>
		/// One frame of the art: the battle camera's path; the presentation's animator, once told to
		/// start, ends its intro, and once told to start the game, ends its hiding.
		/// </summary>
		public static bool Frame()
		{
			var presentation = Object.FindObjectOfType<PvpBattlePresentationAndDownloadBehaviour>();
			if (presentation != null && Played.Add(presentation.GetComponentInChildren<Animator>(true)))
				Ended.Clear();
			if (presentation != null && Triggered(presentation, "StartPresentation") && Ended.Add("StartPresentation"))
				presentation.OnAnimationPresentationFinish();
			if (presentation != null && Triggered(presentation, "StartGame") && Ended.Add("StartGame"))
				presentation.ShowAnimationFinished();
			if (++dbg % 500 == 0) System.Console.WriteLine("DBG pres=" + (presentation != null) + " trig=" + (presentation == null ? "" : string.Join(",", presentation.GetComponentInChildren<Animator>(true).parameters.Select(p => p.name)))
				+ " main=" + (HeroBodiesManager.MainHeroBody == null ? "null" : (HeroBodiesManager.MainHeroBody.CurrentBody == null ? "nobody" : "body")) + " ended=" + string.Join(",", Ended) + " turn=" + GameMaster.World.CurrentBattleInfo.Turn + " res=" + GameMaster.World.CurrentBattleInfo.Result
				+ " cam=" + (Object.FindObjectOfType<BattleCameraBehaviour>() != null) + " dots=" + GameplaySettings.TestDots.Get() + " auto=" + GameplaySettings.AutoBattle.Get()
				+ " paths=" + string.Join(",", Object.FindObjectsOfType<CameraPathAnimator>().Select(p => p.percentage)) + " dist=" + DistanceEnablerOptimized.DoUpdate);
			return BattleHud.Frame();
		}

		static int dbg;
		private static readonly HashSet<Animator> Played = new HashSet<Animator>();
		private static readonly HashSet<string> Ended = new HashSet<string>();

		private static bool Triggered(Component presentation, string trigger)
		{
			return presentation.GetComponentInChildren<Animator>(true).parameters.Any(p => p.name == trigger);
		}
	}
}
