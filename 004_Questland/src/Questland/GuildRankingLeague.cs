/*
 * Fills a league's tier slots with rewards, score thresholds and promotion or demotion flags for
 * the battle event guild ranking. Setup stores the league's local setup and runs RefreshSlots.
 * RefreshSlots reads the reward tiers, this league's ranking positions, the player's guild and the
 * league definition from world config, then walks the local tier list and fills one reused slot
 * per tier. If the ranking is not loaded on the first call, it requests a refresh and runs again
 * from the callback.
 */
using System.Collections.Generic;
using System.Linq;
using DataEntity;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class GuildRankingLeague : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _tierSlotsParent;

        [SerializeField]
        private QLTierRankingSlotBehaviour _tierRankingSlot;

        [SerializeField]
        private TiersSettings _tiersSettings;

        private GuildLeaguesSettings.LeagueSetup _league;
        
        private GuildBattleEventRewards _guildRewards;
        private Guilds _guilds;
        private GuildRankings _guildRankings;
        private UniversalGuildRanking _guildRanking;

        private readonly Dictionary<int, QLTierRankingSlotBehaviour> _tierSlots = new ();
        /// <summary>
        /// Services are resolved from Di on first use and kept. Ranking is looked up the same way
        /// and, while it is still null, is looked up again on each access.
        /// </summary>
        private GuildBattleEventRewards GuildRewards => _guildRewards ??= Di.Resolve<GuildBattleEventRewards>();
        private Guilds Guilds => _guilds ??= Di.Resolve<Guilds>();
        private GuildRankings GuildRankings => _guildRankings ??= Di.Resolve<GuildRankings>();

        private UniversalGuildRanking Ranking => _guildRanking ??= GuildRankings.GetRankingByType("battle_event_guild");
        
        public void Setup(GuildLeaguesSettings.LeagueSetup league)
        {
            _league = league;
            RefreshSlots(true);
        }

        private void RefreshSlots(bool firstEnter = false)
        {
            var leagues = GuildRewards.GetAll();
            // The reward table is keyed one higher than the league ID, while the ranking lists
            // below are indexed by the ID itself, so league 0 reads reward entry 1.
            var league = _league.ID + 1;
            if (!leagues.TryGetValue(league, out var currentLeague))
            {
                GLog.Info("Could not find league with ID: " + league);
                gameObject.Deactivate();
                return;
            }

            List<GuildRankingPosition> positions = null;
            // With no ranking yet, only the first call asks for a refresh. The callback calls
            // RefreshSlots without firstEnter, so a second miss logs and stops instead of
            // requesting again. The this != null test skips the rerun if the component was
            // destroyed meanwhile.
            if (Ranking == null)
            {
                if (firstEnter)
                {
                    GuildRankings.Refresh("battle_event_guild", () =>
                    {
                        if (this != null)
                            RefreshSlots();
                    });
                    return;
                }

                GLog.Info("Could not refresh guild ranking slots: Ranking is null");
                return;
            }

            List<List<GuildRankingPosition>> ranking = Ranking.LeagueRankingPositions;
            
            // not all leagues have guilds
            if (ranking != null && ranking.Count > _league.ID)
            {
                positions = ranking[_league.ID];
            }
            
            
            var myGuildId = -1;
            
            var myGuild = Guilds.GetMyGuild();

            // this should not happen for this panel
            if (myGuild != null)
            {
                myGuildId = myGuild.ID;
            }

            GuildRankingPosition myGuildPosition = null;

            if (positions != null)
                myGuildPosition = positions.FirstOrDefault(x => x.GuildId == myGuildId);

            var rankingLeagues = GameMaster.World.Config.GuildsLeagues;

            GuildsLeagueDefinition myLeague = null;

            if (rankingLeagues.Count > _league.ID)
            {
                myLeague = rankingLeagues[_league.ID];
            }

            // previousTierScore carries the threshold of the tier handled just before this one,
            // and slotIndex advances only when a slot is actually filled.
            var previousTierScore = 0L;
            var minRequiredScore = 0L;
            var slotIndex = 0;

            for (var i = 0; i < _league.Tiers.TiersSetup.Count; i++)
            {
                var tierValues = new SingleTierMock();
                var slot = GetSlot(slotIndex);

                if (slot == null)
                {
                    continue;
                }

                // When the local setup lists more tiers than the reward data, the first extra slot
                // is hidden and the loop ends.
                if (currentLeague.Tiers.Count <= i)
                {
                    slot.gameObject.Deactivate();
                    break;
                }

                var tier = currentLeague.Tiers[i];
                var max = tier.PlaceMax;
                var min = tier.PlaceMin;

                // A tier's threshold is the score of the guild sitting exactly at its PlaceMax. If
                // position 1 scores 1000 and position 5 scores 800, the tier ending at 5 gets
                // previousTierScore 1000 and minRequiredScore 800. With no guild at that place,
                // the threshold stays 0.
                previousTierScore = minRequiredScore;
                minRequiredScore = 0;

                var isMyTier = false;

                if (positions != null)
                {
                    var found = positions.FirstOrDefault(x => x.Position == max);

                    if (found != null)
                    {
                        minRequiredScore = found.Score;
                    }
                }

                if (myGuildPosition != null)
                {
                    // Bounds are inclusive, so a guild at position 4 falls in a tier with PlaceMin
                    // 2 and PlaceMax 5.
                    isMyTier = myGuildPosition.Position <= max && myGuildPosition.Position >= min;
                }


                // If it's my tier, fill the data, if not, just display the data
                if (isMyTier)
                {
                    tierValues.MyScoreValue = myGuildPosition.Score;
                
                    // Searches from the end of the list for a guild placed below this tier's
                    // PlaceMax; if there is none, IndexValue is 0.
                    var lastGuild = positions.Reverse<GuildRankingPosition>().FirstOrDefault(x => x.Position > max);

                    if (lastGuild != null)
                    {
                        // Ratio of this tier's threshold to the previous one, e.g. 800 / 1000 =
                        // 0.8. With no previous threshold no ratio is set.
                        if (previousTierScore > 0)
                            tierValues.ProgressValue = (double)minRequiredScore / previousTierScore;
                        tierValues.IndexValue = myGuildPosition.Position == 1 ? 0 : 2;
                    }
                    else
                    {
                        tierValues.IndexValue = 0;
                    }
                }

                tierValues.RewardValue = new RewardInfo(new InterEntity());
                if (tier.RewardIdMembers > 0)
                    tierValues.RewardValue.AddItem(GearItem.CreateItem((uint) tier.RewardIdMembers, tier.RewardCountMembers));

                tierValues.LeaderRewardValue = new RewardInfo(new InterEntity());
                if (tier.RewardIdLeader > 0)
                    tierValues.LeaderRewardValue.AddItem(GearItem.CreateItem((uint)tier.RewardIdLeader, tier.RewardCountLeader));

                tierValues.IsMyTierValue = isMyTier;
                tierValues.RequiredAmountValue = minRequiredScore;

                tierValues.IsPromotionTier = IsPromotionTier(myLeague, tier);

                // guilds in the last league cannot be demoted
                if (_league.ID == leagues.Count - 1)
                {
                    tierValues.IsDemotionTier = false;
                }
                else
                {
                    tierValues.IsDemotionTier = IsDemotionTier(myLeague, tier);
                }

                slot.gameObject.Activate();
                
                // When the battle_event tier setup is missing, the whole league object is
                // deactivated and this slot is left unfilled.
                var setup = _tiersSettings.GetTierRankingSetup("battle_event");

                if (setup == null)
                {
                    GLog.Warning("Not found settings for tier ranking type", ("Not found settings for rank type: battle_event"));
                    gameObject.Deactivate();
                    continue;
                }
                
                slot.Set(tierValues, setup, _league.Tiers, slotIndex);
                slotIndex++;
            }
        }
        
        /// <summary>
        /// A tier counts as promotion when its worst place is within the promotion count. With
        /// MembersToPromoteCount 3, a tier with PlaceMax 3 qualifies and one with PlaceMax 4 does
        /// not.
        /// </summary>
        private bool IsPromotionTier(GuildsLeagueDefinition league, GuildBattleEventTier tier)
        {
            if (league == null) return false;
            return tier.PlaceMax <= league.MembersToPromoteCount;
        }

        /// <summary>
        /// A tier counts as demotion when its best place is at or below MaxMembers minus
        /// MembersToDemoteCount. With 20 and 5 the cut is 15, so tiers with PlaceMin 15 or higher
        /// count.
        /// </summary>
        private bool IsDemotionTier(GuildsLeagueDefinition league, GuildBattleEventTier tier)
        {
            if (league == null) return false;
            return tier.PlaceMin >= league.MaxMembers - league.MembersToDemoteCount;
        }

        private void DisableAllSlots()
        {
            foreach (var keyValuePair in _tierSlots.Each())
            {
                keyValuePair.Value.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Returns the cached slot for an index, or instantiates one under _tierSlotsParent and
        /// caches it. If instantiation yields null, null is returned and nothing is cached.
        /// </summary>
        private QLTierRankingSlotBehaviour GetSlot(int i)
        {
            if (_tierSlots.TryGetValue(i, out var slot))
                return slot;

            slot = Instantiate(_tierRankingSlot, _tierSlotsParent, false);
            
            if (slot == null)
            {
                GLog.Warning("Can't instantiate tier ranking slot");
                return null;
            }
            
            _tierSlots[i] = slot;
            return slot;

        }
    }
}
