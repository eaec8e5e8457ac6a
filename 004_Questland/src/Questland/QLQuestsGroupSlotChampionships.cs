/*
 * A championship variant of the quests group slot. Setup styles the frame and header by the
 * group's state (near end, active, ended), chooses between the enter and results buttons, lays out
 * item icons, and fills in the player's rank and reward tier. Outside the details panel, rank data
 * is shown at once and again when the ranking request returns. On the details panel the bottom bar
 * and both buttons are hidden.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
	public class QLQuestsGroupSlotChampionships : QLQuestsGroupSlot
	{
		[Space]
		[Header("Championships")]
		[SerializeField] private SpriteLoader _currentRankTierImage;
		[SerializeField] private TextMeshProUGUI _currentRankValue;
		[SerializeField] private SpriteLoader _currentRewardsTierImage;
		[SerializeField] private TextMeshProUGUI _currentRewardsTierText;
		/// <summary>
		/// Lexicon tag shown as the rank whenever Refresh cannot resolve a ranked position.
		/// </summary>
		[SerializeField] private string _unrankedTextTag;
		[SerializeField] private GameObject _bottomBar;
		[SerializeField] private Image _frameBottom;
		[SerializeField] private Image _frameTop;
		/// <summary>
		/// Icon anchors: group 2 is used when exactly two items are displayed, group 3 for any
		/// other count.
		/// </summary>
		[SerializeField] private RectTransform[] _itemsToDisplayGroup3;
		[SerializeField] private RectTransform[] _itemsToDisplayGroup2;
		[SerializeField] private QLButtonLoader _enterQuestButton;
		[SerializeField] private QLButtonLoader _showResultsButton;
		[SerializeField] private TextMeshProUGUI _championshipHeaderText;

		private readonly List<QLItemIcon> _spawnedDisplayIcons = new List<QLItemIcon>();

		/// <summary>
		/// _settings and _progressBarForeground come from QLQuestsGroupSlot, whose Setup runs
		/// first.
		/// </summary>
		public override void Setup(QuestsGroup questsGroup, bool isOnDetailsPanel)
		{
			base.Setup(questsGroup, isOnDetailsPanel);

			if (questsGroup == null)
				return;

			_championshipHeaderText.text = questsGroup.ExtraName;

			_frameBottom.sprite = questsGroup.IsActive ? _settings._slotBottomActive : _settings._slotBottomInactive;

			// Defaults to the enter button; only the ended branch swaps to the results button.
			// IsNearEnd is tested before IsActive, so an ending group gets the ending header.
			_enterQuestButton.gameObject.Activate();
			_showResultsButton.gameObject.Deactivate();

			if (questsGroup.IsNearEnd)
			{
				_frameTop.sprite = _settings._headerTopEnding;
			}
			else if (questsGroup.IsActive)
			{
				_frameTop.sprite = _settings._headerTopActive;
			}
			else
			{
				_frameTop.sprite = _settings._headerTopEnded;
				_enterQuestButton.gameObject.Deactivate();
				_showResultsButton.gameObject.Activate();
			}

			SetupItemsToDisplay();

			// On the details panel this overrides the button choice above and hides both buttons.
			if (isOnDetailsPanel)
			{
				_bottomBar.SetActive(false);
				_enterQuestButton.gameObject.Deactivate();
				_showResultsButton.gameObject.Deactivate();
			}
			else
			{
				// Refresh runs once with whatever ranking data is already there, then again from
				// the request callback unless the slot was destroyed.
				Refresh();
				questsGroup.SendGetRankingRequest(() =>
				{
					if (this != null)
						Refresh();
				}, false);
				_bottomBar.SetActive(true);
			}

			// The progress bar foreground is hidden for three frames and then shown again, unless
			// the slot is destroyed first.
			if (isOnDetailsPanel)
			{
				_progressBarForeground.gameObject.SetActive(false);
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(3, () =>
				{
					if (this == null)
						return;
					_progressBarForeground.gameObject.SetActive(true);
				}, this));
			}
		}

		/// <summary>
		/// Starts from the unranked text and "N/A" and keeps them unless each step resolves in
		/// turn: hero group, a score of at least PointsRequiredForRanking, ranking, tiers,
		/// position, ladder and rewards tier.
		/// </summary>
		private void Refresh()
		{
			_currentRankValue.text = Lexicon.GetByTextTag(_unrankedTextTag);
			_currentRewardsTierText.text = "N/A";

			if (QuestsGroup == null)
				return;

			HeroQuestsGroup heroQuestsGroup = QuestsGroup.GetHeroQuestsGroup();
			if (heroQuestsGroup == null)
				return;

			long score = heroQuestsGroup.GetTotalScore();
			if (score < QuestsGroup.PointsRequiredForRanking)
				return;

			IRankingList ranking = QuestsGroup.GetRanking();
			MiniEventRewards[] tiers = QuestsGroup.RankingRewardsTiers;

			if (ranking == null || tiers == null)
				return;

			IPlayerRankingPosition myPositionInRanking = ranking.GetMyPosition();
			if (myPositionInRanking == null)
				return;

			IPlayerRankingPosition[] ladder = ranking.Ladder;
			if (ladder == null)
				return;

			MiniEventRewards myRewards = QuestsGroup.GetMyRewardsTier();
			if (myRewards == null)
				return;

			_currentRankValue.text = "#" + myPositionInRanking.Position;
			_currentRewardsTierText.text = myRewards.Name;
			_currentRankTierImage.LoadSprite(myRewards.TierImageGraphicsId);
			_currentRewardsTierImage.LoadSprite(myRewards.ChestImageGraphicsId);
		}

		private void SetupItemsToDisplay()
		{
			// Pools icons by index. A pooled icon keeps the parent chosen when it was created, so
			// its anchor depends on the item count at that first creation.
			List<uint> itemsToDisplay = QuestsGroup.ItemsToDisplay;

			for (int i = 0; i < itemsToDisplay.Count; i++)
			{
				QLItemIcon icon;
				uint itemId = itemsToDisplay[i];

				if (_spawnedDisplayIcons.Count > i)
				{
					icon = _spawnedDisplayIcons[i];
				}
				else
				{
					Transform parent = GetParent(itemsToDisplay.Count, i);

					icon = ResourceLoader.CreateIconOptimized(parent);
					_spawnedDisplayIcons.Add(icon);
				}

				// The popup closure captures the item created for this index.
				GearItem item = GearItem.CreateItem(itemId);

				icon.Set(new QLItemIcon.Config
				{
					Item = item,
					ShowLevel = false,
					IconSize = 70,
					OnItemSelected = id =>
					{
						if (item != null)
							item.ShowPopup();
					}
				});

				icon.gameObject.SetActive(true);
			}

			for (int i = itemsToDisplay.Count; i < _spawnedDisplayIcons.Count; i++)
			{
				_spawnedDisplayIcons[i].gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// An index past the chosen anchor group logs a warning and falls back to the first anchor;
		/// e.g. four items use group 3, and with three anchors the fourth icon goes to parents[0].
		/// </summary>
		private Transform GetParent(int rewardsCount, int rewardIndex)
		{
			RectTransform[] parents = rewardsCount == 2 ? _itemsToDisplayGroup2 : _itemsToDisplayGroup3;
			if (parents.Length <= rewardIndex)
			{
				GLog.Warning("Championship item to display parent could not be found",
					"RewardsCount: ", rewardsCount, " RewardIndex: ", rewardIndex);

				return parents[0];
			}

			return parents[rewardIndex];
		}

		/// <summary>
		/// Opens the details panel, passing whether the group has ended.
		/// </summary>
		public void OnClickShowRankingPanel()
		{
			GameMaster.Switcher.ShowQuestsGroupDetailsPanel(QuestsGroup, QuestsGroup.HasEnded);
		}
	}
}
