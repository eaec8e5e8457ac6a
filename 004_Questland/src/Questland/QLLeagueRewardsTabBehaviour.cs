/*
 * Fills the rewards tab for one league with pooled reward rows and a promotion-reward header.
 * Setup(int) stores the league number and rebuilds; nothing happens for an unranked hero or a
 * league number of zero or less. Whether the header is visible after its own Setup decides the
 * scroll content's top offset. Rows are hidden, then reused or instantiated by index through
 * GetSlot, each given its ranking reward and the player's rank, and the grid is re-sorted.
 * GetPlayerRank returns -1 unless the viewed league is the hero's, and a real position otherwise.
 */
namespace Questland
{
    using System.Collections.Generic;
    using Tornelia.Stone.Extensions;
    using UnityEngine;

    public class QLLeagueRewardsTabBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private GameObject _slotPrefab;
        [SerializeField] private QLGrid _gridForSlots;
        [SerializeField] private QLLeaguePromotionRewardBehaviour _leaguePromotionReward;
        [SerializeField] private RectTransform _scrollContent;
        /// <summary>
        /// This top offset applies to the scroll content only while the promotion header is active;
        /// otherwise the offset is 0.
        /// </summary>
        [SerializeField] private float _promotionRewardOffset = -185;

        private readonly List<QLLeagueRankingRewardSlot> _spawnedSlots = new List<QLLeagueRankingRewardSlot>();
        private int _leagueNumber;

        private List<PvpReward> PvpRewards
        {
            get
            {
                // Looked up again on every access rather than cached.
                return GameMaster.World.PvpRewards.GetLeagueRewards(_leagueNumber);
            }
        }

        public void Setup(int leagueNumber)
        {
            _leagueNumber = leagueNumber;
            Setup();
        }
        
        private void Setup()
        {
            if (GameMaster.Hero.Stats.IsUnranked || _leagueNumber <= 0)
            {
                return;
            }

            _leaguePromotionReward.Setup();
            var offsetMax = _scrollContent.offsetMax;
            offsetMax.y = _leaguePromotionReward.gameObject.activeSelf ? _promotionRewardOffset : 0;
            _scrollContent.offsetMax = offsetMax;
            int playerRank = this.GetPlayerRank();
            // Every pooled row is hidden first; GetSlot reactivates only the rows this reward list
            // reaches.
            for (int index = 0, end = _spawnedSlots.Count; index < end; index++)
            {
                _spawnedSlots[index].gameObject.SetActive(false);
            }

            List<PvpReward> pvpRewards = this.PvpRewards;
            if (pvpRewards == null || pvpRewards.Count <= 0)
            {
                Log.Message(MessageType.Warning, "Pvp reward list for league nr: ", _leagueNumber, " is null or empty");
                return;
            }

            for (int index = 0, end = pvpRewards.Count; index < end; index++)
            {
                QLLeagueRankingRewardSlot slot = GetSlot(index);
                PvpReward reward = pvpRewards[index];
                if (slot == null)
                {
                    // Returning here ends the whole Setup, so later rows stay hidden and the grid
                    // is not re-sorted.
                    return;
                }

                if (reward == null)
                {
                    slot.gameObject.SetActive(false);
                    return;
                }

                slot.Setup(reward.RankingReward, playerRank);
            }

            // Sorting runs once, after every row is filled.
            _gridForSlots.SortedReposition();
        }

        private int GetPlayerRank()
        {
            // -1 is returned whenever the viewed league is not the hero's league.
            if (_leagueNumber != GameMaster.World.Hero.Stats.LeagueNumber)
            {
                return -1;
            }

            PvpLeague league = GameMaster.World.Leagues.GetHeroLeague();
            if (league == null)
            {
                return -1;
            }

            return league.GetCurrentHeroLeaguePosition();
        }

        private QLLeagueRankingRewardSlot GetSlot(int i)
        {
            // A pooled row at this index is reactivated and returned; otherwise a new row is
            // instantiated under the grid.
            if (_spawnedSlots.Count > i && _spawnedSlots[i] != null)
            {
                _spawnedSlots[i].gameObject.SetActive(true);
                return _spawnedSlots[i];
            }

            GameObject icon = Instantiate(_slotPrefab, _gridForSlots.transform, false);
            if (icon == null)
            {
                Log.Message(MessageType.Error, "Item Icon Prefab is null");
                return null;
            }

            // The new row takes this tab's layer and is registered with the grid before its
            // transform is reset.
            ResourceLoader.SetLayer(icon.transform, this.gameObject.layer);
            this._gridForSlots.AddChild(icon.transform);
            icon.transform.localScale = Vector3.one;
            icon.transform.localPosition = Vector3.zero;
            // The row is named from its index, padded to four digits.
            icon.name = StringFormatter.AddLeadingZeros(i, 4);
            QLLeagueRankingRewardSlot iconBehaviour = icon.GetComponent<QLLeagueRankingRewardSlot>();
            if (iconBehaviour == null)
            {
                Log.Message(MessageType.Warning, "spawned icon dont have correct behaviour");
                return null;
            }

            // Rows are added to the pool only after the component lookup succeeds.
            this._spawnedSlots.Add(iconBehaviour);

            return iconBehaviour;
        }
    }
}
