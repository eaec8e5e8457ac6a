using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone.Utils;

namespace GameTests.Battle
{
	/// <summary>
	/// A battle as the battle screen joins it: the server's battle answer read by BattleParser,
	/// a BattleFlow over it, and views for every warrior, attack, spell and passive wired through
	/// the MVC controllers. The views finish their animations at once.
	/// </summary>
	public class BattleRun
	{
		public readonly BattleInfo Info;
		public readonly BattleFlow Flow;
		public readonly BattleViews Views = new BattleViews();
		public readonly List<BattleResultType> Finished = new List<BattleResultType>();
		public int WavesDefeated;
		public int Decisions;
		/// <summary>
		/// The player's move in a decision turn; the AI plays it when this is null.
		/// </summary>
		public Action<BattleFlow> Decide;

		public BattleRun(BattleInfo replayOf = null, [CallerFilePath] string here = "")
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
				var parser = new StoringBattleParser();
				var path = Path.Combine(Path.GetDirectoryName(here), "battle.json");
				parser.ParseSingle(JsonHelper.Deserialize<Dictionary<string, object>>(File.ReadAllText(path)));
				Info = parser.Info;
			}

			Flow = new BattleFlow(Info);
			Flow.OnBattleFinished += result => Finished.Add(result);
			Flow.OnDefendersWaveDefeated += () => { WavesDefeated++; Flow.ShowWavePassives(); };
			Flow.OnPlayerDecision += () =>
			{
				Decisions++;
				if (Decide != null) Decide(Flow);
				else Flow.PlayerTurnAI();
			};
			Views.Connect(Flow);
		}

		public BattleResultType Play()
		{
			Flow.Initialize();
			Flow.StartBattle();
			return Finished.Count > 0 ? Finished[0] : BattleResultType.UnknownYet;
		}

		public IWarriorModel Warrior(int id)
		{
			return Info.GetWarrior(id);
		}

		private class StoringBattleParser : BattleParser
		{
			public BattleInfo Info;

			protected override void StoreParsedData(BattleInfo battleInfo)
			{
				Info = battleInfo;
			}

			protected override bool ShouldParseBattleLocationInfo()
			{
				return false;
			}
		}
	}
}
