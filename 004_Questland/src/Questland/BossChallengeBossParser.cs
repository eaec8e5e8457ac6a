/*
 * Refreshes the single boss challenge record in GameMaster.World from a dictionary payload. The
 * payload covers boss identity and graphics, damage figures, maintenance times, ranking position,
 * a loot preview and the previous boss. The "ladder" list goes to a RankingsParser, "loot_preview"
 * goes to a TemplateRewardParser, and "prev" is parsed recursively into a new data object.
 * NotifyFinished then raises BossChalleneBossDataInfoChanged and resets the boss challenge timer.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class BossChallengeBossParser : Parser<BossChallengeBossInfo, BossChallengeBossInfoData>
    {
        #region SubParsers

        private readonly RankingsParser _rankingParser = new RankingsParser();
        private readonly TemplateRewardParser _rewardParser = new TemplateRewardParser();
        
        #endregion

        public override BossChallengeBossInfo GetTargetObject()
        {
            return GameMaster.World.BossChallenge;
        }
        
		protected override void ParseData(Dictionary<string, object> data, BossChallengeBossInfoData storage)
        {
            // Stamped at parse time, and also for the nested "prev" record.
            storage.UpdateTimestamp = Timer.Timestamp();
            TryParseType("id",             data, ref storage.Id);
            TryParseType("img",            data, ref storage.SmallGraphicId);
            TryParseType("imgbig",         data, ref storage.BigGraphicId);
            TryParseType("avatar",         data, ref storage.AvatarGraphicId);
            TryParseType("scale",          data, ref storage.BigGraphicScaleBattle);
            TryParseType("scale_infoscreen",          data, ref storage.BigGraphicScalePanel);
            TryParseType("name",           data, ref storage.Name);
            TryParseType("inf_dmg",        data, ref storage.InflictedDamage);
            TryParseType("m_start_in",     data, ref storage.MaintenanceStartIn);
            TryParseType("m_end_in",       data, ref storage.MaintenanceEndIn);
            // Both keys write RankingPosition. When both are present, the "pos" value is read
            // second and is the one kept.
            TryParseType("pos_prev",       data, ref storage.RankingPosition);
            TryParseType("pos",            data, ref storage.RankingPosition);
			TryParseType("inf_dmg_max",    data, ref storage.InflictedDamageMax);
			TryParseType("loots_turn",     data, ref storage.LootTurns);

	        var lootsList = ConvertToList("loot_preview", data);
	        // Loot is replaced only when "loot_preview" is present. Otherwise the previous rewards
	        // and RewardsUpdateTimestamp stay as they were.
	        if (lootsList != null)
	        {
		        storage.RewardsUpdateTimestamp = Timer.Timestamp();
		        storage.LootRewards.Clear();
				var lootsData = _rewardParser.ParseMultipleItems(lootsList, true); 
		        if (lootsData != null)
		        {
			        storage.LootRewards.AddRange(lootsData);
		        }
	        }
	        
            var rankingList = ConvertToList("ladder", data);
            if (rankingList != null)
            {
				_rankingParser.ParseRanking(rankingList, RankingType.BossChallengeDamageRanking);
            }
            
            var prevBossData = ConvertToDict("prev", data);
            // PrevBoss is reset on every parse, so a payload without "prev" clears it. A "ladder"
            // inside "prev" also reaches the ranking parser.
            storage.PrevBoss = null;
            if (prevBossData != null)
            {
                storage.PrevBoss = new BossChallengeBossInfoData();
                ParseData(prevBossData, storage.PrevBoss);
            }
        }

        protected override void ParseData(List<object> data, BossChallengeBossInfoData storage) {}

        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.BossChalleneBossDataInfoChanged);
            GameMaster.World.BossChallenge.ResetTimer();
        }
    }
}
