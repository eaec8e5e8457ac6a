using System;
using System.Collections.Generic;
using System.IO;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Utils;

namespace GameTests.Battle
{
	/// <summary>
	/// A battle as the battle screen joins it: the battle answer read by the battle parser,
	/// a BattleFlow over it, and views for every warrior, attack, spell and passive wired through
	/// the MVC controllers. The views finish their animations at once.
	/// </summary>
	public class BattleRun
	{
		public readonly BattleInfo Info;
		public readonly BattleFlow Flow;
		public readonly BattleViews Views = new BattleViews();
		public readonly List<BattleResultType> Finished = new List<BattleResultType>();
		/// <summary>
		/// The wave the flow reached at each defeated wave.
		/// </summary>
		public readonly List<int> WavesReached = new List<int>();
		/// <summary>
		/// The player's move in a decision turn; the AI plays it when this is null.
		/// </summary>
		public Action<BattleFlow> Decide;

		public BattleRun(BattleInfo replayOf = null)
		{
			GameplaySettings.TestDots.Set(true);
			if (replayOf != null)
			{
				Info = replayOf;
				Info.IsReplay = true;
				Info.Reset();
			}
			else
			{
				// The battle the stand-in server answers the stage's battle begin request with.
				var path = Path.Combine(AppContext.BaseDirectory, "Battle/data/battlenew/battlebegin.json");
				var answer = JsonHelper.Deserialize<Dictionary<string, object>>(File.ReadAllText(path));
				var data = (Dictionary<string, object>)answer["data"];
				Info = new BattleReplayParser().Parse((Dictionary<string, object>)data["battle"]);
			}

			Flow = new BattleFlow(Info);
			Flow.OnBattleFinished += result => Finished.Add(result);
			Flow.OnDefendersWaveDefeated += () => { WavesReached.Add(Flow.CurrentWave); Flow.ShowWavePassives(); };
			Flow.OnPlayerDecision += () =>
			{
				if (Decide != null) Decide(Flow);
				else Flow.PlayerTurnAI();
			};
			// A replay is joined as the battle log joins it: attack and passive views only.
			if (replayOf != null) Views.ConnectLog(Flow);
			else Views.Connect(Flow);
		}

		public BattleResultType Play()
		{
			Flow.Initialize();
			Flow.StartBattle();
			return Finished.Count > 0 ? Finished[0] : BattleResultType.UnknownYet;
		}

		/// <summary>
		/// The player's first decision merges one dot of the hero's fixed board ("3111111|2222222")
		/// on the given target; the AI plays the later turns.
		/// </summary>
		public BattleRun WithFirstDecision(int spellID, int dots, int targetID)
		{
			bool decided = false;
			Decide = flow =>
			{
				// As on the battle screen, queued attacks play first; the player decides once
				// nothing is queued.
				if (flow.HasAttacks || decided)
				{
					flow.PlayerTurnAI();
					return;
				}
				decided = true;
				flow.PlayerTurnManual(spellID, Warrior(targetID), dots);
			};
			return this;
		}

		/// <summary>
		/// Row 0, column 0: a colour 3 dot, the stun spell 301.
		/// </summary>
		public const int StunDot = 1 << 14;

		/// <summary>
		/// Row 0, column 1: a colour 1 dot, the melee spell 101.
		/// </summary>
		public const int MeleeDot = 1 << 13;

		public BattleRun WithStunDecision(int targetID)
		{
			return WithFirstDecision(301, StunDot, targetID);
		}

		public IWarriorModel Warrior(int id)
		{
			return Info.GetWarrior(id);
		}
	}
}
