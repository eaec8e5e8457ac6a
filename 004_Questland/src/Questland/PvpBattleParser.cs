/*
 * Reads the PvP mode from a battle record and maps it to a battle mode before handing the rest of
 * the record to BattleParser. The result is exposed through CurrentMode, and battle location info
 * is not parsed.
 */
using System.Collections.Generic;

namespace Questland
{
	public class PvPBattleParser : BattleParser
	{
		private const string TAG_BATTLE_MODE = "mode";

		private Tornelia.Questland.Battle.BattleModeType _mode;
		
		protected override void ParseData(Dictionary<string, object> data, Tornelia.Stone.Network.NullData storage)
		{
			var modeInt = PvpModeType.Unknown;
			
			// Only League, Unranked and WinStreak change _mode. Any other result, including the
			// Unknown default, leaves _mode at its value from the previous parse.
			TryParseEnum(TAG_BATTLE_MODE, data, ref modeInt, ServerDictionary.GetPvpMode);
			switch (modeInt)
			{
				case PvpModeType.League:
					_mode = Tornelia.Questland.Battle.BattleModeType.League;
					break;
				case PvpModeType.Unranked:
					_mode = Tornelia.Questland.Battle.BattleModeType.Unranked;
					break;
				case PvpModeType.WinStreak:
					_mode = Tornelia.Questland.Battle.BattleModeType.Winstreak;
					break;
			}
			
			// _mode is set before base.ParseData runs, so any call to CurrentMode during that
			// parse sees this battle's mode.
			base.ParseData(data, storage);
		}
		
		protected override Tornelia.Questland.Battle.BattleModeType CurrentMode()
		{
			return _mode;
		}

		protected override bool ShouldParseBattleLocationInfo()
		{
			return false;
		}
	}
}
