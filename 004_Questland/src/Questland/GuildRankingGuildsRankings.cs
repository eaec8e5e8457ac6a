/*
 * Keeps one lazily built ranking view per league index and shows only the requested one.
 * ShowLeague asks GetLeague for the view. On the first request for an index, GetLeague clones the
 * template under the parent, calls Setup with that index, hides the clone and stores it.
 * ShowLeague then switches every stored view on or off, so only the requested one ends up active.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class GuildRankingGuildsRankings : MonoBehaviour
    {
        [SerializeField]
        private GuildRankingRanking _rankingsTemplate;

        [SerializeField]
        private Transform _rankingsParent;

        [SerializeField]
        private GuildLeaguesSettings _guildRankingLeaguesSettings;

        private Dictionary<int, GuildRankingRanking> _spawnedRankings = new ();
        private void Awake()
        {
            _rankingsTemplate.gameObject.SetActive(false);
        }

        public void ShowLeague(int index)
        {
            var activeLeague = GetLeague(index);

            foreach (var ranking in _spawnedRankings)
            {
                ranking.Value.gameObject.SetActive(ranking.Value == activeLeague);
            }
        }

        private GuildRankingRanking GetLeague(int index)
        {
            if(!_spawnedRankings.TryGetValue(index, out var ranking))
            {
                var go = Instantiate(_rankingsTemplate.gameObject, _rankingsParent);
                ranking = go.GetComponent<GuildRankingRanking>();
                ranking.Setup(index);
                go.SetActive(false);
                _spawnedRankings.Add(index, ranking);
            }

            return ranking;
        }
    }
}
