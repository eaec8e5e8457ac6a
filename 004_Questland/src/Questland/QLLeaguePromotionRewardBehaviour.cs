/*
 * Shows the promotion reward the hero can still collect: a "from" cup and name for the current
 * league, and a "to" cup, name and item icons for the highest lower league number whose promotion
 * reward is not yet taken. The object hides itself when no such league exists. Item icons are
 * spawned once per reward slot and reused on later Setup calls.
 */
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLLeaguePromotionRewardBehaviour : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _fromCups;

        [SerializeField]
        private GameObject[] _toCups;

        [SerializeField]
        private TextMeshProUGUI _fromLeagueName;

        [SerializeField]
        private TextMeshProUGUI _toLeagueName;

        [SerializeField]
        private RectTransform[] _rewards;

        private readonly List<QLItemIcon> _icons = new List<QLItemIcon>();


        public void Setup()
        {
            int currentLeagueLevel = GameMaster.Hero.Stats.LeagueNumber;

            _fromLeagueName.text = PvpLeagues.GetLeagueName(currentLeagueLevel);

            for (int i = 0; i < _fromCups.Length; i++)
            {
                _fromCups[i].ChangeActive(i == currentLeagueLevel);
            }

            int rewardLeagueNumber = 0;
            // The search walks down from one below the current league and stops at 1. The first
            // untaken reward wins: with current league 4, where league 3's reward is taken and
            // league 2's is not, the result is 2.
            for (int i = currentLeagueLevel - 1; i > 0; i--)
            {
                if (GameMaster.Hero.Stats.IsLeageuPromiotionRewardTaken(i) == true)
                {
                    continue;
                }

                rewardLeagueNumber = i;
                break;
            }

            // Zero means every lower league's reward has been taken, or the hero is in league 1,
            // so there is nothing to show.
            if (rewardLeagueNumber == 0)
            {
                gameObject.Deactivate();
                return;
            }

            gameObject.Activate();

            if (rewardLeagueNumber >= 0)
            {
                _toLeagueName.text = PvpLeagues.GetLeagueName(rewardLeagueNumber);
            }

            for (int i = 0; i < _toCups.Length; i++)
            {
                _toCups[i].ChangeActive(i == rewardLeagueNumber);
            }

            SetupRewards(rewardLeagueNumber);
        }

        private void SetupRewards(int leageuNumber)
        {
            var rewardForLeague = GameMaster.World.PvpRewards.GetLeagueAdvanceReward(leageuNumber);

            var items = rewardForLeague?.AllItemsIncludingCurrency();

            for (int i = 0; i < _rewards.Length; i++)
            {
                var icon = GetIcon(i);
                // Slots beyond the reward's item count, or slots whose icon could not be created,
                // are hidden. A missing reward hides every slot.
                var item = items != null && i < items.Count ? items[i] : null;

                if (icon == null || item == null)
                {
                    _rewards[i].gameObject.Deactivate();
                    continue;
                }

                _rewards[i].gameObject.Activate();


                icon.Set(new QLItemIcon.Config()
                {
                    Item = item,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
                    IconSize = (int)_rewards[i].sizeDelta.x,
                });
            }
        }

        public QLItemIcon GetIcon(int index)
        {
            // Icons are cached in slot order. An index equal to the cache size spawns the next
            // icon inside the slot with that index.
            if (index >= 0 && index < _icons.Count)
            {
                return _icons[index];
            }

            if (index < 0 || index >= _rewards.Length)
            {
                return null;
            }

            var spawned = ResourceLoader.CreateIcon(_rewards[index]);

            if (spawned == null)
            {
                return null;
            }

            _icons.Add(spawned);

            return spawned;
        }

    }
}
