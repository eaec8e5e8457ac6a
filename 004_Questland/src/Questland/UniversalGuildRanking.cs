/*
 * View of one ranking of a given type. It reads the ladder list, the grouped ladder2 lists, the
 * ladder_members list and the my_guild and top_guild entries. The progress methods turn the hero's
 * or the guild's position into a fraction. Refresh timing is delegated to GuildRankings, which is
 * resolved lazily.
 */
using System.Collections.Generic;
using DataEntity;
using Zenject;

namespace Questland
{
    public class UniversalGuildRanking : InfoEntityData
    {
        private const string TAG_MY_GUILD = "my_guild";
        private const string TAG_TOP_GUILD = "top_guild";

        private readonly string _type;

        private GuildRankings _rankings;

        public UniversalGuildRanking(InterEntity entity, string type) : base(entity)
        {
            _type = type;
        }

        /// <summary>
        /// Resolved on first use and cached.
        /// </summary>
        private GuildRankings Rankings { get { return _rankings ?? (_rankings = Di.Resolve<GuildRankings>()); } }

        public string RankingType()
        {
            return _type;
        }

        public void Clear()
        {
            // Clear removes only the my_guild and top_guild entries; the ladder lists stay.
            var idsInterEntity = new InterEntity(Entity, false, TAG_MY_GUILD);
            if (idsInterEntity.IsValid)
                idsInterEntity.Remove();
            
            idsInterEntity = new InterEntity(Entity, false, TAG_TOP_GUILD);
            if (idsInterEntity.IsValid)
                idsInterEntity.Remove();
        }

        public List<GuildRankingPosition> RankingPositions
        {
            get
            {
                var idsInterEntity = new InterEntity(Entity, false, "ladder");
                var guildTierRankingPositions = idsInterEntity.GetMyChildren(
                    entity => new GuildRankingPosition(entity));

                return guildTierRankingPositions;
            }
        }

        public List<List<GuildRankingPosition>> LeagueRankingPositions
        {
            get
            {
                var idsInterEntity = new InterEntity(Entity, false, "ladder2");

                var guildTierRankingTiersPositions = new List<List<GuildRankingPosition>>();
                // Each child of ladder2 becomes one list of positions; the 0 each child returns is
                // only a placeholder result.
                idsInterEntity.GetMyChildren<int>(entity =>
                {
                    guildTierRankingTiersPositions.Add(InterEntity.GetChildren(entity,
                        subEntity => new GuildRankingPosition(subEntity)));

                    return 0;
                });

                return guildTierRankingTiersPositions;
            }
        }

        public List<PlayerRankingPosition> GuildMembers
        {
            get
            {
                // Returns null when the hero has no guild, which is why GetMembersProgress checks
                // the guild id before using this list.
                if (GameMaster.Hero.Stats.GuildID <= 0)
                    return null;

                var idsInterEntity = new InterEntity(Entity, false, "ladder_members");
                return idsInterEntity.GetMyChildrenWithKeys((entity, o) => new PlayerRankingPosition(entity));
            }
        }

        public float GetMembersProgress()
        {
            if (GameMaster.Hero.Stats.GuildID <= 0)
                return 0f;
            
            var guildMembers = GuildMembers;
            for (int i = 0, total = guildMembers.Count; i < total; i++)
            {
                var guild = guildMembers[i];
                if (guild.PlayerId == GameMaster.Hero.ID)
                    return total > 1 ? ((float)guild.Position - 1) / (total - 1) : 0f;
            }
            return 0f;
        }

        public float GetGuildsProgress()
        {
            if (GameMaster.Hero.Stats.GuildID <= 0)
                return 0f;
            var rankingPositions = RankingPositions;
            for (int i = 0, total = rankingPositions.Count; i < total; i++)
            {
                var guild = rankingPositions[i];
                // Uses the same formula over the guild ladder, matching on the hero's guild id.
                if (guild.GuildId == GameMaster.Hero.Stats.GuildID)
                    return total > 1 ? ((float)guild.Position - 1) / (total - 1) : 0f;
            }
            return 0f;
        }

        private GuildRankingPosition GetGuild(string tag)
        {
            var topGuildEntity = new InterEntity(Entity, false, tag);

            if (topGuildEntity.IsValid == false)
                return null;

            var topGuild = new GuildRankingPosition(topGuildEntity);

            // An entry whose guild id is zero or below is treated as absent.
            return topGuild.GuildId <= 0 ? null : topGuild;
        }

        public GuildRankingPosition TopGuild { get { return GetGuild(TAG_TOP_GUILD); } }

        public GuildRankingPosition MyGuild { get { return GetGuild(TAG_MY_GUILD); } }

        public bool IsNeededToBeRefreshed { get { return Rankings.IsNeedToBeRefreshed(_type); } }

        public int SecondsLeft { get { return Rankings.TimeLeftToNextRefresh(_type); } }
    }
}
