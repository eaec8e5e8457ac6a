/*
 * Keeps one lazily built reward view per league index and shows only the requested one. On the
 * first request for an index, GetLeague clones the hidden template under the holder and calls
 * Setup with the league settings whose ID equals the index. ShowLeague then activates the
 * requested view and deactivates every other stored one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Questland
{
    public class GuildRankingLeagueRewards : MonoBehaviour
    {
        [SerializeField]
        private GuildRankingLeague _guildRankingLeagueTemplate;

        [SerializeField]
        private Transform _guildRankingLeaguesHolder;

        [SerializeField]
        private GuildLeaguesSettings _guildRankingLeaguesSettings;

        private Dictionary<int, GuildRankingLeague> _spawnedLeagues = new ();
        private void Awake()
        {
            _guildRankingLeagueTemplate.gameObject.SetActive(false);
        }

        public void ShowLeague(int index)
        {
            var activeLeague = GetLeague(index);

            foreach (var league in _spawnedLeagues)
            {
                league.Value.gameObject.SetActive(league.Value == activeLeague);
            }
        }

        private GuildRankingLeague GetLeague(int index)
        {
            if(!_spawnedLeagues.TryGetValue(index, out var league))
            {
                var go = Instantiate(_guildRankingLeagueTemplate.gameObject, _guildRankingLeaguesHolder);
                league = go.GetComponent<GuildRankingLeague>();
                go.SetActive(false);

                var customSetup = _guildRankingLeaguesSettings.Leagues.FirstOrDefault(x => x.ID == index);

                // A missing ID is logged as an error and the first configured league is used
                // instead; First throws if Leagues is empty.
                if (customSetup == null)
                {
                    GLog.Error("Could not find League setting in GuildLeaguesSettings with id: " + index + ". Using first found.");
                    customSetup = _guildRankingLeaguesSettings.Leagues.First();
                }
                league.Setup(customSetup);
                _spawnedLeagues.Add(index, league);
            }

            return league;
        }
    }
}
