/*
 * Draws one row of a league reward table: a rank label, one icon per reward up to the number of
 * icon parents, and a highlight frame when the player's rank falls inside the row's range. Setup
 * stores the reward and the player rank, then fills the rank label, the icons and the frame in
 * that order. The frame step runs last because it recolours the rank label the first step wrote.
 * Icons are cached by slot index across Setup calls. Each call hides every cached icon and parent
 * first and reactivates only the ones the new reward needs.
 */
namespace Questland
{
    using System.Collections.Generic;
    using Tornelia.Stone.Extensions;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class QLLeagueRankingRewardSlot : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _labelRankText;
        [SerializeField] private TextMeshProUGUI _rankLabel;
        /// <summary>
        /// The count of this list caps how many rewards are drawn, and each parent's width sets its
        /// icon size.
        /// </summary>
        [SerializeField] private List<RectTransform> _itemIconParents;
        [SerializeField] private GameObject _playerRankFrame;
        /// <summary>
        /// Index 0 colours the rank label for rows outside the player's range and index 1 for rows
        /// inside it, so at least two entries are needed.
        /// </summary>
        [SerializeField] private Color[] _rankColors;

        /// <summary>
        /// Keyed by slot index and kept for the component's lifetime, so a reused row does not
        /// spawn new icons.
        /// </summary>
        private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

        private Reward Reward
        {
            get { return _rankingReward.Reward; }
        }

        private RankingReward _rankingReward;
        private int _playerRank;

        public void Setup(RankingReward rankReward, int playerRank)
        {
            _playerRank = playerRank;
            _rankingReward = rankReward;
            SetupRankPosition();
            SetupItemRewards();
            SetupPlayerRankFrame();
        }

        private void SetupPlayerRankFrame()
        {
            if (_rankingReward == null)
            {
                return;
            }

            // Both bounds are inclusive: with First 4 and Last 10, ranks 4 through 10 show the
            // frame and rank 11 does not.
            if (_playerRank >= _rankingReward.FirstRewardedPosition && _playerRank <= _rankingReward.LastRewardedPosition)
            {
                _playerRankFrame.SetActive(true);

                _rankLabel.color = _rankColors[1];

                return;
            }

            _rankLabel.color = _rankColors[0];

            _playerRankFrame.SetActive(false);
        }

        private void SetupRankPosition()
        {
            _rankLabel.text = string.Empty;

            if (_rankingReward == null)
            {
                return;
            }

            if (_labelRankText != null)
            {
                _labelRankText.text = Lexicon.Get(LexiconTags.I_RANK);
            }

            // A one-position reward reads like "#3", and a range reads like "#4-10".
            if (_rankingReward.FirstRewardedPosition == _rankingReward.LastRewardedPosition)
            {
                _rankLabel.text = "#" + _rankingReward.FirstRewardedPosition;
                return;
            }

            _rankLabel.text = "#" + _rankingReward.FirstRewardedPosition + "-" + _rankingReward.LastRewardedPosition;
        }

        private void SetupItemRewards()
        {
            // Everything from a previous Setup is hidden first, so a reward with fewer items than
            // the last one leaves no stale icons behind.
            foreach (KeyValuePair<int, QLItemIcon> qlItemIcon in _spawnedIcons.Each())
            {
                qlItemIcon.Value.gameObject.Deactivate();
            }

            for (int index = 0, end = _itemIconParents.Count; index < end; index++)
            {
                _itemIconParents[index].gameObject.Deactivate();
            }

            // Gold comes first, then gems, then the other items, and this order decides which
            // parent slot each reward lands in.
            List<GearItem> itemsToReward = new List<GearItem>();

            if (Reward.GoldReward > 0)
            {
                GearItem goldItem = GearItem.CreateGoldItem(Reward.GoldReward);
                itemsToReward.Add(goldItem);
            }

            if (Reward.PremiumReward > 0)
            {
                GearItem gemsItem = GearItem.CreateGemsItem(Reward.PremiumReward);
                itemsToReward.Add(gemsItem);
            }

            List<GearItem> otherItemsToReward = Reward.AllItems();
            if (otherItemsToReward != null)
            {
                itemsToReward.AddRange(otherItemsToReward);
            }

            if (itemsToReward.Count == 0)
            {
                return;
            }

            // Rewards beyond the parent count are skipped: five rewards with four parents show
            // only the first four.
            for (int index = 0, end = itemsToReward.Count; index < end; index++)
            {
                if (index >= _itemIconParents.Count)
                {
                    continue;
                }

                QLItemIcon icon = GetIcon(index, _itemIconParents[index].transform);
                GearItem itemToDraw = itemsToReward[index];
                // A null item keeps its icon cached but leaves its parent hidden, so that slot
                // shows nothing.
                if (itemToDraw == null)
                {
                    continue;
                }

                icon.gameObject.SetActive(true);
                _itemIconParents[index].gameObject.Activate();
                QLItemIcon.Config iconConfig = new QLItemIcon.Config()
                {
                    Item = itemToDraw,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
                                       QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level,
                    IconSize = (int)_itemIconParents[index].sizeDelta.x
                };

                icon.Set(iconConfig);
            }
        }

        /// <summary>
        /// Returns the cached icon for the index and reactivates it if it is hidden; otherwise it
        /// creates one under the given parent and caches it. A failed creation caches nothing, so
        /// the next call tries again.
        /// </summary>
        private QLItemIcon GetIcon(int index, Transform itemIconParent)
        {
            QLItemIcon specificIcon;
            if (_spawnedIcons.TryGetValue(index, out specificIcon))
            {
                if (!specificIcon.gameObject.activeSelf)
                {
                    specificIcon.gameObject.SetActive(true);
                }

                return specificIcon;
            }

            specificIcon = ResourceLoader.CreateIcon(itemIconParent);
            if (specificIcon == null)
            {
                Log.Message(MessageType.Error, "Spawned icon doesnt have item icon behaviour.");
                return null;
            }

            _spawnedIcons[index] = specificIcon;

            return specificIcon;
        }
    }
}
