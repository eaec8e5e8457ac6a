/*
 * Shows the league battle history in a grid. Awake hooks the grid's create and update callbacks,
 * Show hands the grid the battles held in GameMaster.World.PvpLeagueBattleHistory, and each row is
 * then filled through OnUpdateGridItem.
 */
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// The arena's battle history: a row per battle of the league history the game fetched,
	/// newest first.
	/// </summary>
	public class QLPvpBattleHistoryPopup : GenericPopupBehaviour
	{
		[SerializeField] private QLPvpBattleHistorySlot _slotPrefab;
		[SerializeField] private ScrollRect _scrollView;
		[SerializeField] private QLLoopGrid _grid;

		protected override void Awake()
		{
			// The callbacks are added before base.Awake, so they are already in place for anything
			// the base class runs there.
			_grid.OnGridItemCreateDelegate += () => Instantiate(_slotPrefab, _grid.transform, false);
			_grid.OnUpdateGridItemDelegate += OnUpdateGridItem;
			base.Awake();
		}

		public override TweenBase Show(object parameter)
		{
			_grid.AddGridItems(GameMaster.World.PvpLeagueBattleHistory.Battles);
			_grid.Reposition();
			// In Unity's ScrollRect a value of 1 is the top, so the list opens at its start.
			_scrollView.verticalNormalizedPosition = 1;
			return base.Show(parameter);
		}

		private void OnUpdateGridItem(object item, MonoBehaviour behaviour, int slotIndex)
		{
			var slot = behaviour as QLPvpBattleHistorySlot;
			if (slot != null)
			{
				slot.Set(item as PvpBattleHistoryEntry);
			}
		}

		public void OnClickClose()
		{
			CloseSelf();
		}
	}
}
