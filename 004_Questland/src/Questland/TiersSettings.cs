/*
 * Holds the designer-set look of tier rankings: a colour for the player's own row, a list of
 * per-tier visuals keyed by Index, and a list of per-ranking-type score sprites. Both lookups scan
 * their list and return the first matching entry, or null when none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    [Serializable]
    public class TiersSettings : ScriptableObject
    {
        #region Serializable fields

        public Color CurrentSlotBackgroundColor;
        [SerializeField]
        private List<TierSetup> _tiersSetup;
        [SerializeField]
        private List<TierRankingsSetup> _tierRankingsSetup;

        #endregion
        
        #region Properties

        public List<TierSetup> TiersSetup
        {
            get => _tiersSetup;
            set => _tiersSetup = value;
        }

        public List<TierRankingsSetup> TiersRankingsSetup
        {
            get => _tierRankingsSetup;
            set => _tierRankingsSetup = value;
        }

        #endregion

        /// <summary>
        /// Matches on the Index field, not on the list position, so the list can be in any order.
        /// Duplicate Index values resolve to the first one, and an index with no entry gives null,
        /// which the row uses to hide itself.
        /// </summary>
        public TierSetup GetSetupForIndex(int index)
        {
            for (int i = 0, length = _tiersSetup.Count; i < length; i++)
            {
                if (_tiersSetup[i].Index == index)
                {
                    return _tiersSetup[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Compares RankingType with ordinal string equality, so case and spelling must match
        /// exactly.
        /// </summary>
        public TierRankingsSetup GetTierRankingSetup(string rankingType)
        {
            for (int i = 0, length = _tierRankingsSetup.Count; i < length; i++)
            {
                if (_tierRankingsSetup[i].RankingType == rankingType)
                {
                    return _tierRankingsSetup[i];
                }
            }

            return null;
        }

        [Serializable]
        public class TierSetup
        {
            public int Index;
            public string TierNameTag;
            /// <summary>
            /// Defaults to true, which makes TierNameTag a lexicon tag; when false it is shown as
            /// literal text.
            /// </summary>
            public bool TranslateName = true;
            public Sprite ChestSprite;
            public Sprite CupSprite;
            public Sprite NextTierCupSprite;
            public Color TierBackgroundColor;
            /// <summary>
            /// Defaults to true; when false, the row hides its rank range label.
            /// </summary>
            public bool ShowRankLabel = true;
        }

        [Serializable]
        public class TierRankingsSetup
        {
            public string RankingType;
            public Sprite ScoreSprite;
            public uint ScoreItemTemplateId;
        }
    }
}
