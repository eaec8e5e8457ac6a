/*
 * Asset holding per-league display setup: id, name, button sprite, tier settings and background
 * colour, stored as a serializable array.
 */
using UnityEngine;

namespace Questland
{
    public class GuildLeaguesSettings : ScriptableObject
    {
        public LeagueSetup[] Leagues;

        [System.Serializable]
        public class LeagueSetup
        {
            public int ID;
            public string Name;
            public Sprite ButtonImage;
            public TiersSettings Tiers;
            public Color BackgroundColor;
        }
    }
}
