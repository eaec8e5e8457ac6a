/*
 * Holds the ranking tabs as Ranking objects and answers lookups over them. AreSame compares only
 * Type, so the container treats each RankingType as a single ranking. Every lookup scans Objects
 * in order and takes the first match. The results are a new list of positions, the Ranking itself,
 * or one hero's position searched across all tabs. A lookup for the local hero skips the search
 * and returns a profile held in the hero's stats.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class Rankings: MultiDataContainer<Ranking, RankingData>
    {
        public readonly RankingRewards Rewards = new RankingRewards();

        /// <summary>
        /// Two entries count as the same ranking when their Type matches, and no other field is
        /// compared.
        /// </summary>
        protected override bool AreSame(RankingData a, RankingData b)
        {
            return a.Type == b.Type;
        }

        protected override Ranking Create(RankingData data)
        {
            return DataObject<RankingData>.Create<Ranking>(data);
        }
        
        public List<RankingPosition> GetRankingPositions(RankingType type)
        {
            for (int i = 0, c = Objects.Count; i < c; i++)
            {
                if (Objects[i].Type == type)
                {
                    // The positions go into a new list, so a caller can add or remove entries
                    // without changing the ranking's own list.
                    return new List<RankingPosition>(Objects[i].GetRankingPositions());
                }
            }

            // An unknown type gives an empty list, never null.
            return new List<RankingPosition>();
        }

        public Ranking GetRankingByType(RankingType type)
        {
            for (int i = 0, c = Objects.Count; i < c; i++)
            {
                var ranking = Objects[i];
                if (ranking.Type == type)
                {
                    return ranking;
                }
            }

            return null;
        }
        
        public RankingPosition GetAnyPositionForHero(long heroID, bool notifyMissing = true)
        {
            // The local hero is answered from its stats profile, even when a tab also lists that
            // hero.
            if (heroID == GameMaster.Hero.ID)
            {
                return GameMaster.Hero.Stats.FakeRankingProfile;
            }

            // Tabs are searched in Objects order, so a hero listed in several tabs gets the
            // position from the first tab that contains it.
            for (int tabIndex = 0, tabCount = Objects.Count; tabIndex < tabCount; tabIndex++)
            {
                var rankingPositions = Objects[tabIndex].GetRankingPositions();
                for (int posIndex = 0; posIndex < rankingPositions.Count; posIndex++)
                {
                    if (rankingPositions[posIndex].HeroId == heroID)
                    {
                        return rankingPositions[posIndex];
                    }
                }
            }

            // Pass false when a missing hero is expected, to look up without logging; the result
            // is null either way.
            if (notifyMissing)
            {
                UnityEngine.Debug.LogWarning("ranking not found: " + heroID);
            }

            return null;
        }
    }
}
