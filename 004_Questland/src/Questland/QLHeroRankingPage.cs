using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// A hero ranking page of the hall of fame (power, hero power or boss challenge, as its layout
	/// sets): a row per hero in ladder order, the player's own row marked, and a scroll to it.
	/// </summary>
	public class QLHeroRankingPage : QLRankingPageBase
	{
		[SerializeField]
		private RankingType _rankingType;

		[SerializeField]
		private QLLoopGrid _grid = null;

		[SerializeField]
		private QLPvpRankingSlot _slotPrefab = null;

		[SerializeField]
		private ScrollRect _scroll = null;

		public override void SetSlots()
		{
			if (_grid.OnGridItemCreateDelegate == null)
			{
				_grid.OnGridItemCreateDelegate = () => Instantiate(_slotPrefab, _grid.transform, false);
				_grid.OnUpdateGridItemDelegate = SetSlot;
			}

			_grid.RemoveAllGridItems();
			Ranking ranking = GameMaster.World.Rankings.GetRankingByType(_rankingType);
			if (ranking != null)
			{
				_grid.AddGridItems(ranking.GetRankingPositions());
			}
			_grid.Reposition();
		}

		private void SetSlot(object item, MonoBehaviour behaviour, int index)
		{
			RankingPosition position = item as RankingPosition;
			QLPvpRankingSlot slot = behaviour as QLPvpRankingSlot;
			if (position == null || slot == null)
			{
				return;
			}

			slot.Setup(new QLPvpRankingSlot.Config
			{
				Id = position.HeroId,
				Name = position.HeroName,
				Level = position.HeroLevel,
				Score = position.HeroScore
			});
		}

		public override RankingType GetRankingType()
		{
			return _rankingType;
		}

		public override void ScrollToPlayerPosition()
		{
			Ranking ranking = GameMaster.World.Rankings.GetRankingByType(_rankingType);
			int index = ranking == null ? -1 : ranking.GetMyLadderIndex();
			if (index >= 0 && _grid.ItemsCount() > 1)
			{
				_scroll.verticalNormalizedPosition = 1f - (float)index / (_grid.ItemsCount() - 1);
			}
		}
	}
}
