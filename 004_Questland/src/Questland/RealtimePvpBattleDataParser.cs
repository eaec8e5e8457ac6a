using Battle = Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// Parses the battle of a live duel as the campaign battle parser does, in the live duel mode
	/// and without a campaign location, and tells the battle which team the player fights in.
	/// </summary>
	public class RealtimePvpBattleDataParser : BattleParser
	{
		/// <summary>The number of the player's team in the duel, as the status reply gives it.</summary>
		public int MyTeamID;

		protected override Tornelia.Questland.Battle.BattleModeType CurrentMode()
		{
			return Tornelia.Questland.Battle.BattleModeType.RealtimePvp;
		}

		protected override bool ShouldParseBattleLocationInfo()
		{
			return false;
		}

		protected override void StoreParsedData(Battle.BattleInfo battleInfo)
		{
			battleInfo.Config.MyTeamID = MyTeamID;
			base.StoreParsedData(battleInfo);
		}
	}
}
