/*
 * Ranking panel that flattens an IRanking into one list of slot data, with tier headers mixed
 * among positions. It feeds the list to a QLLoopGrid whose slots are instances of one prefab, each
 * bound per item in SetComponent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland.UniversalRanking
{
	public class BasicRankingPanel : RankingPanelBase
	{
		[SerializeField]
		private RankingPositionSlotBase _slotPrefab;

		[SerializeField]
		private ScrollRectEx _rankingScroll;

		[SerializeField]
		private QLLoopGrid _grid;

		public class RankingSlotData
		{
			// Exactly one of them must be set
			public IRankingPosition Position;
			public ITier Tier;

			public bool IsPromotion;
			public bool IsDemotion;
		}

		private IRanking _ranking;

		protected override void CustomAwake()
		{
			base.CustomAwake();

			_grid.OnGridItemCreateDelegate += CreateSlot;
			_grid.OnUpdateGridItemDelegate += SetComponent;
		}

		public override void Setup(IRanking ranking)
		{
			// Stored before the grid is filled because SetComponent passes it to every slot it
			// binds.
			_ranking = ranking;

			_grid.AddGridItems(GetSlotsData(ranking));
		}

		protected virtual IEnumerable<RankingSlotData> GetSlotsData(IRanking ranking)
		{
			var positions = ranking.GetAllPositions();
			var tiers = ranking.GetAllTiers();

			var result = new List<RankingSlotData>(positions.Count + tiers.Count);

			using (var tiersEnumerator = tiers.GetEnumerator())
			{
				ITier currentTier = null;

				if (tiersEnumerator.MoveNext())
					currentTier = tiersEnumerator.Current;

				for (var positionIndex = 0; positionIndex < positions.Count; positionIndex++)
				{
					var position = positions[positionIndex];

					// A tier header goes before the first position whose place equals its
					// MinPlace, and the decrement retries the same position against the next tier.
					// With the mock's tiers (MinPlace 1, 2, 4) and places 1 to 4, the result is
					// Top 1, #1, Mid, #2, #3, Bottom, #4. Tiers advance only on a match, so a tier
					// whose MinPlace matches no position holds back all later ones; positions and
					// tiers are expected in matching order.
					if (currentTier != null && position.Position == currentTier.MinPlace)
					{
						result.Add(new RankingSlotData
						{
							Tier = currentTier
						});

						currentTier = null;

						if (tiersEnumerator.MoveNext())
							currentTier = tiersEnumerator.Current;

						// since we grabbed the current position due to it being the last one inside a tier
						--positionIndex;

						continue;
					}

					result.Add(new RankingSlotData
					{
						Position = position
					});
				}
			}

			return result;
		}

		void SetComponent(object item, MonoBehaviour behaviour, int slotIndex)
		{
			var slot = behaviour as RankingPositionSlotBase;

			if (slot == null)
				return;

			var slotData = item as RankingSlotData;

			// Null or empty data still resets the slot as a blank position, so a reused slot shows
			// no stale content.
			if (slotData == null)
			{
				slot.SetupAsPositionSlot(_ranking, null);
				GLog.Warning("Slot data is null");
			}
			else if (slotData.Position != null)
			{
				slot.SetupAsPositionSlot(_ranking, slotData.Position);
			}
			else if (slotData.Tier != null)
			{
				slot.SetupAsTierSummary(_ranking, slotData.Tier);
			}
			else
			{
				slot.SetupAsPositionSlot(_ranking, null);
				GLog.Warning("Slot data is invalid");
			}
		}

		MonoBehaviour CreateSlot()
		{
			return Instantiate(_slotPrefab, _grid.transform, false);
		}
	}
}
