using System.Collections.Generic;
using System.Linq;
using GameTests.Battle;
using Questland;
using Tornelia.Questland.Battle;
using UnityEngine;

namespace Screens.Tests
{
	/// <summary>
	/// The arena battle screen on the start program's placeholders (stubs/Start/Placeholders/Battle.cs):
	/// the player's battle setting, and the art's part while it plays.
	/// </summary>
	internal static class ArenaHud
	{
		public static void Register()
		{
			// The player's setting: the battle plays itself.
			GameplaySettings.AutoBattle.Set(BattleAttackMode.FullAuto);
			GameplaySettings.TestDots.Set(false);
			// The loading screen's part: the asset list that the static data names (the arena's decoration) is fetched.
			GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);
			var listed = false;
			GameMaster.Resources.DownloadAssetsList(ok => listed = true, Tornelia.Stone.Utils.Settings.Instance.NewAssetsCRC.Get());
			Network.Tests.GameSession.WaitFor("the asset list", () => listed);
		}

		/// <summary>
		/// One frame of the art: the battle camera's path; the presentation's animator, once told to
		/// start, ends its intro, and once told to start the game, ends its hiding.
		/// </summary>
		public static bool Frame()
		{
			var presentation = Object.FindObjectOfType<PvpBattlePresentationAndDownloadBehaviour>();
			if (presentation != null && Ends(presentation, "StartPresentation"))
				presentation.OnAnimationPresentationFinish();
			if (presentation != null && Ends(presentation, "StartGame"))
				presentation.ShowAnimationFinished();
			return BattleHud.Frame();
		}

		private static readonly HashSet<(int, string)> Ended = new HashSet<(int, string)>();

		/// <summary>True once, on the first frame after the presentation's animator got the trigger.</summary>
		private static bool Ends(Component presentation, string trigger)
		{
			return presentation.GetComponentInChildren<Animator>(true).parameters.Any(p => p.name == trigger)
				&& Ended.Add((presentation.GetInstanceID(), trigger));
		}
	}
}
