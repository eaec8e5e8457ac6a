/*
 * Asset mapping a ranking type string to the sprite shown with its score; lookup returns the first
 * exact match or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class GuildsRankingsSetting : ScriptableObject
    {
        [SerializeField] private List<RankingSetup> _rankingsSetups;

        public RankingSetup GetRankingSetup(string rankingType)
        {
            for (int i = 0, total = _rankingsSetups.Count; i < total; i++)
            {
                if (_rankingsSetups[i].RankingType == rankingType)
                    return _rankingsSetups[i];
            }
            return null;
        }

        [System.Serializable]
        public class RankingSetup
        {
            public string RankingType;
            public Sprite ScoreSprite;
        }
    }
}
