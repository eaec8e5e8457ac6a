/*
 * Guild tab of the ranking screen: fills a recycling QLLoopGrid with guild rows built from the
 * global guild ranking, and shows a separate panel for the player's own guild. SetSlots registers
 * the grid's create and update callbacks once, clears and refills the grid, repositions it, then
 * sets up the own-guild panel. GetGuilds pairs ranking entries with guilds the Guilds service
 * knows and skips unknown IDs. The own-guild panel is hidden when the flag is off or the player
 * has no guild, and the scroll layout is recomputed each time the panel is toggled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLGuildsRankingPage : QLRankingPageBase
	{
		[SerializeField]
		private QLLoopGrid _grid = null;

		[SerializeField]
		private QLGuildRankingSlotBehaviour _slotPrefab = null;

		[SerializeField]
		private GameObject _myGuildPanel = null;

		[SerializeField]
		private QLGuildRankingSlotBehaviour _myGuildSlot = null;

		[SerializeField]
		private VerticalLayoutGroup _scrollLayout = null;

		protected override void Awake()
		{
			// Resets the grid positioner two frames after Awake rather than at once; the null
			// check covers the grid being gone by then.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, delegate
			{
				if (_grid != null)
				{
					_grid.ResetPositioner();
				}
			}, this));
		}

		private void SetupMyGuildPanel()
		{
			if (!GameMaster.Flags.ShowMyGuildRankingPosition)
			{
				_myGuildPanel.SetActive(value: false);
				// Forces the vertical layout to recompute now, so the scroll area reflects the
				// panel change without waiting for the next layout pass.
				_scrollLayout.CalculateLayoutInputVertical();
				_scrollLayout.SetLayoutVertical();
				return;
			}
			GuildGlobalRanking guildGlobalRanking = Di.Resolve<GuildGlobalRanking>();
			Guilds guilds = Di.Resolve<Guilds>();
			Guild myGuild = guilds.GetMyGuild();
			if (myGuild == null)
			{
				_myGuildPanel.SetActive(value: false);
				_scrollLayout.CalculateLayoutInputVertical();
				_scrollLayout.SetLayoutVertical();
				return;
			}
			// A guild with no known ranking position shows 0 points and position 0.
			int eventPoints = 0;
			int position = 0;
			MyGuildPosition myGuildPosition = guildGlobalRanking.GetMyGuildPosition();
			if (myGuildPosition != null)
			{
				eventPoints = myGuildPosition.Score;
				position = myGuildPosition.Place;
			}
			// Layout is recomputed after activation and before SetValues fills the slot.
			_myGuildPanel.SetActive(value: true);
			_scrollLayout.CalculateLayoutInputVertical();
			_scrollLayout.SetLayoutVertical();
			// The row is built on the spot, so ShowDetails on _myGuildSlot opens this own-guild
			// data.
			_myGuildSlot.SetValues(new HallOfFameGuildPosition
			{
				Position = position,
				EventPoints = eventPoints,
				Guild = myGuild
			});
		}

		private MonoBehaviour CreateSlot()
		{
			// Rows are parented under the grid's transform and keep their local layout
			// (worldPositionStays false).
			GameObject slotObject = Object.Instantiate(_slotPrefab.gameObject, _grid.transform, worldPositionStays: false);
			if (slotObject == null)
			{
				return null;
			}
			return slotObject.GetComponent<QLGuildRankingSlotBehaviour>();
		}

		private void SetComponent(object itemObject, MonoBehaviour slot, int index)
		{
			// itemObject is whatever SetSlots passed to AddGridItem, which here is a
			// HallOfFameGuildPosition from GetGuilds.
			HallOfFameGuildPosition guild = itemObject as HallOfFameGuildPosition;
			QLGuildRankingSlotBehaviour rankingSlot = slot as QLGuildRankingSlotBehaviour;
			if (rankingSlot == null)
			{
				Log.Message(MessageType.Warning, "Guild ranking slot behaviour is null");
			}
			else
			{
				rankingSlot.SetValues(guild);
			}
		}

		public override void SetSlots()
		{
			// Callbacks are assigned only when unset, so repeated SetSlots calls don't replace
			// delegates the grid already holds.
			if (_grid.OnGridItemCreateDelegate == null)
			{
				_grid.OnGridItemCreateDelegate = CreateSlot;
			}
			if (_grid.OnUpdateGridItemDelegate == null)
			{
				_grid.OnUpdateGridItemDelegate = SetComponent;
			}
			// All rows are cleared before refilling so the grid mirrors the current ranking;
			// Reposition runs once after every item is added.
			_grid.RemoveAllGridItems();
			HallOfFameGuildPosition[] guilds = GetGuilds();
			for (int i = 0; i < guilds.Length; i++)
			{
				_grid.AddGridItem(guilds[i]);
			}
			_grid.Reposition();
			SetupMyGuildPanel();
		}

		private HallOfFameGuildPosition[] GetGuilds()
		{
			GuildGlobalRankingPosition[] globalGuildRanking = Di.Resolve<GuildGlobalRanking>().GetGlobalGuildRanking();
			List<HallOfFameGuildPosition> positions = new List<HallOfFameGuildPosition>();
			Guilds guilds = Di.Resolve<Guilds>();
			int i = 0;
			// Position is the ranking index plus one, counted before any skip, so an unknown guild
			// leaves a gap: if the third entry's guild is missing, rows show 1, 2, 4.
			for (int rankingLength = globalGuildRanking.Length; i < rankingLength; i++)
			{
				GuildGlobalRankingPosition guildGlobalRankingPosition = globalGuildRanking[i];
				Guild guild = guilds.GetGuild(guildGlobalRankingPosition.GuildID);
				if (guild == null)
				{
					GLog.Warning("Could not find guild with ID: " + guildGlobalRankingPosition.GuildID);
					continue;
				}
				HallOfFameGuildPosition position = new HallOfFameGuildPosition
				{
					Position = i + 1,
					EventPoints = guildGlobalRankingPosition.Points,
					Guild = guild
				};
				positions.Add(position);
			}
			return positions.ToArray();
		}

		private HallOfFameGuildPosition[] GetFakeGuilds()
		{
			// Takes at most 20 found guilds ordered by power, highest first, with event points
			// equal to power divided by 100 in integer division (power 12345 gives 123); positions
			// are then numbered from 1.
			HallOfFameGuildPosition[] positions = (from x in (from x in Di.Resolve<Guilds>().GetFoundGuilds()
					orderby x.Power descending
					select x).Take(20)
				select new HallOfFameGuildPosition
				{
					EventPoints = x.Power / 100,
					Guild = x
				}).ToArray();
			for (int i = 0; i < positions.Length; i++)
			{
				positions[i].Position = i + 1;
			}
			GLog.Info("Created: " + positions.Length + " fake positions");
			return positions;
		}

		public override RankingType GetRankingType()
		{
			return RankingType.GuildsEventBattleRanking;
		}

		public override void ScrollToPlayerPosition()
		{
		}
	}
}
