/*
 * Shows one league of the "battle_event_guild" guild ranking in a recycling grid, split into
 * promote, normal and demote zones with separator rows between them. On enable it reads the
 * league's positions, builds GuildRankingPositionWrapper items and hands them to the grid, whose
 * callbacks create slots from the prefab and bind each one to its wrapper. The list is built with
 * whatever league index is held when OnEnable runs; a later Setup call takes effect on the next
 * refresh or enable. The hero's own guild row is also copied into a separate fixed slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
	public class GuildRankingRanking : MonoBehaviour
	{
		[SerializeField] private QLLoopGrid _grid;
		[SerializeField] private ScrollRectEx _guildsScroll;
		[SerializeField] private GuildRankingPositionSlot _prefab;
		[SerializeField] private GuildsRankingsSetting _setting;
		[SerializeField] private SwitchBehaviour _isRankingEmpty;
		[SerializeField] private GameObject _currentGuildBar;
		[SerializeField] private GuildRankingPositionSlot _myGuildPositionSlot;

		private GuildsRankingsSetting.RankingSetup _setup;

		private int _leagueIndex;
		
		private Guilds _guilds;
		private Guilds Guilds => _guilds ?? (_guilds = Di.Resolve<Guilds>());

		private GuildRankings _guildRankings;
		private GuildRankings GuildRankings => _guildRankings ?? (_guildRankings = Di.Resolve<GuildRankings>());
			
		private UniversalGuildRanking _guildRanking;

		/// <summary>
		/// A null result is not cached, so each access retries the lookup until a ranking is found.
		/// </summary>
		private UniversalGuildRanking Ranking => _guildRanking ?? (_guildRanking = GuildRankings.GetRankingByType("battle_event_guild", false));
		
		//use OnEnable <-> OnDisable Because we need to reload data when user moves guild to another league
		private void Awake()
		{
			// The grid calls SetComponent to bind a data item to a recycled slot and CreateSlot to
			// spawn a new slot.
			_grid.OnUpdateGridItemDelegate += SetComponent;
			_grid.OnGridItemCreateDelegate += CreateSlot;
			// Resets the grid positioner one frame after Awake, if the grid still exists then.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
			{
				if (_grid != null)
				{
					_grid.ResetPositioner();
				}
			}, this));
		}

		private void OnEnable()
		{
			_setup = _setting.GetRankingSetup("battle_event_guild");
			SetupGuildsRanking();
			
			// Subscribed only while enabled, so a hidden ranking is not rebuilt on refresh.
			GuildRankings.OnGuildRankingsRefreshed += OnRankingRefreshed;
		}
		
		private void OnDisable()
		{
			GuildRankings.OnGuildRankingsRefreshed -= OnRankingRefreshed;
		}

		public void Setup(int leagueIndex)
		{
			_leagueIndex = leagueIndex;
		}

		public void OnRankingRefreshed()
		{
			// Passes false so a refresh rebuilds rows without resetting the scroll position.
			SetupGuildsRanking(false);
		}
		
		private void SetComponent(object item, MonoBehaviour behaviour, int slotindex)
		{
			var slot = behaviour as GuildRankingPositionSlot;
			var wrapper = item as GuildRankingPositionWrapper;

			if (slot == null)
			{
				GLog.Warning("GuildRankingRanking spawned behavior is not a GuildRankingPositionSlot");
				return;
			}

			if (wrapper == null)
			{
				GLog.Warning("GuildRankingRanking spawned item is not a GuildRankingPositionWrapper");
				return;
			}

			// Guild rows carry a position and status; separator wrappers carry only their type.
			if (wrapper.Type == GuildRankingPositionType.Normal)
			{
				slot.SetupAsSlot(wrapper.Slot, _setup, wrapper.Status);    
			}
			else
			{
				slot.SetupAsSeparator(wrapper.Type == GuildRankingPositionType.Promotion);
			}
		}
		
		private MonoBehaviour CreateSlot()
		{
			return Instantiate(_prefab, _grid.transform, false);
		}

		private void SetupGuildsRanking(bool firstEnter = true)
		{
			if (Ranking == null)
			{
				_isRankingEmpty.Value = true;
				return;
			}

			var leaguesRankingsPositions = Ranking.LeagueRankingPositions;
			if (leaguesRankingsPositions == null || leaguesRankingsPositions.Count <= 0)
			{
				_isRankingEmpty.Value = true;
				return;
			}

			if (leaguesRankingsPositions.Count <= _leagueIndex)
			{
				GLog.Warning("GuildRanking: could not get league with id: " + _leagueIndex);
				_isRankingEmpty.Value = true;
				return;
			}

			var currentRankings = leaguesRankingsPositions[_leagueIndex];

			_isRankingEmpty.Value = false;

			var myGuild = Guilds.GetMyGuild();
			// The fixed own-guild bar is shown only when the hero's guild appears in this league.
			var currentGuildRankingsPositionExists = myGuild != null && currentRankings.Any(x => x.GuildId == myGuild.ID);
			_currentGuildBar.SetActive(currentGuildRankingsPositionExists);

			// -1 disables the promotion zone and int.MaxValue the demotion zone, so without a league
			// config every row stays Normal and no separator is added.
			var membersToPlaceWithoutDemotion = -1;
			var membersToPlaceDemotion = int.MaxValue;
			
			var leagues = GameMaster.World.Config.GuildsLeagues;
			if (leagues.Count <= _leagueIndex)
			{
				GLog.Warning("GuildRanking: could not get league config with id: " + _leagueIndex);
			}
			else
			{
				var membersToDemote = leagues[_leagueIndex].MembersToDemoteCount;
				// With 20 rows and 3 to demote this gives 17: rows 17 to 19 are ToDemote and the
				// Demotion separator goes before row 17.
				membersToPlaceDemotion = currentRankings.Count - membersToDemote;
				
				// Rows with index below this count are ToPromote; with 5, rows 0 to 4 promote and
				// the Promotion separator goes before row 5.
				membersToPlaceWithoutDemotion = leagues[_leagueIndex].MembersToPromoteCount;
			}
			
			// Capacity covers every row plus the two separators.
			List<GuildRankingPositionWrapper> wrappers = new List<GuildRankingPositionWrapper>(currentRankings.Count + 2);
			for (int i = 0; i < currentRankings.Count; i++)
			{
				// The i > 0 test keeps a promotion count of zero from placing a separator above
				// the first row.
				if (membersToPlaceWithoutDemotion == i && i > 0)
				{
					wrappers.Add(new GuildRankingPositionWrapper()
					{
						Type = GuildRankingPositionType.Promotion
					});
				}

				if (membersToPlaceDemotion == i)
				{
					wrappers.Add(new GuildRankingPositionWrapper()
					{
						Type = GuildRankingPositionType.Demotion
					});
				}
				
				var slotStatus = GuildRankingPositionSlot.Status.Normal;
				// Promotion is tested first, so if the zones overlap in a short league a row
				// becomes ToPromote.
				if (membersToPlaceWithoutDemotion > i)
				{
					slotStatus = GuildRankingPositionSlot.Status.ToPromote;
				}
				else if (membersToPlaceDemotion <= i)
				{
					slotStatus = GuildRankingPositionSlot.Status.ToDemote;
				}

				var rankingPosition = currentRankings[i];
				
				if (myGuild != null && rankingPosition.GuildId == myGuild.ID)
				{
					_myGuildPositionSlot.SetupAsSlot(rankingPosition, _setup, slotStatus);
				}
				
				wrappers.Add(new GuildRankingPositionWrapper()
				{
					Slot = rankingPosition,
					Status = slotStatus
				});
			}

			// The grid is cleared and refilled on every rebuild, then its visible items are
			// refreshed.
			_grid.RemoveAllGridItems();
			_grid.AddGridItems(wrappers);
			_grid.RefreshCurrent(true);
			
			if (firstEnter)
			{
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
				{
					// One frame after filling, scrolls by ranking progress: progress 0.25 gives a
					// normalized position of 0.75, where 1 is the top.
					_guildsScroll.verticalNormalizedPosition = 1 - Ranking.GetGuildsProgress();
				}, this));
			}
		}
	}

	/// <summary>
	/// Grid item for one row: a separator uses only Type, while a guild row sets Slot and Status
	/// and leaves Type at its default value.
	/// </summary>
	public class GuildRankingPositionWrapper
	{
		public GuildRankingPositionType Type;
		public GuildRankingPosition Slot;
		public GuildRankingPositionSlot.Status Status;
	}
}
