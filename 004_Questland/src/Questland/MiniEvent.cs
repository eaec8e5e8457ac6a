/*
 * Reads one timed mini event's settings from a data entity: schedule timestamps, display graphics,
 * level and rank limits, milestone tiers, quest ids and reward lists. Milestone, quest and reward
 * lists are parsed on first use and cached per instance. The hero's progress for the same event is
 * fetched by ID from GameMaster.World.HeroMiniEvents and combined with the quest ids into
 * EventQuest objects, used for claim checks, and required before a ranking request is sent. Time
 * checks compare Timer.Timestamp() with the start, end and display_to values on every read.
 */
using System.Collections.Generic;
using System.Linq;
using DataEntity;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using JetBrains.Annotations;

namespace Questland
{
	public class MiniEvent : InfoEntityData
	{
		private const string TAG_ID = "id";
		private const string TAG_START_TIMESTAMP = "start";
		private const string TAG_END_TIMESTAMP = "end";
		private const string TAG_DISPLAY_TO_TIMESTAMP = "display_to";
		private const string TAG_NAME = "name";
		private const string TAG_MILESTONES = "milestones";
		private const string TAG_QUESTS = "quests";
		private const string TAG_TOP_BAR = "topbar_img";
		private const string TAG_POINTS_IMG = "points_img";
		private const string TAG_REWARDS_LIST = "reward_list";
		private const string TAG_HERO_RANK = "hero_rank";
		private const string TAG_REQUIRED_RANK_SCORE = "req_rank_score";
		private const string TAG_MIN_LEVEL = "min_level";
		private const string TAG_MAX_LEVEL = "max_level";

		public int ID
		{
			get { return InterEntity.Value<int>(Entity, false, TAG_ID); }
		}

		public string Name
		{
			get { return InterEntity.Value<string>(Entity, false, TAG_NAME); }
		}

		public double StartTimestamp
		{
			get { return InterEntity.Value<double>(Entity, false, TAG_START_TIMESTAMP); }
		}

		public double EndTimestamp
		{
			get { return InterEntity.Value<double>(Entity, false, TAG_END_TIMESTAMP); }
		}

		public double DisplayToTimestamp
		{
			get { return InterEntity.Value<double>(Entity, false, TAG_DISPLAY_TO_TIMESTAMP); }
		}

		public bool IsActive
		{
			// Both bounds are strict, so at exactly the start or end timestamp the event is not
			// active; at the end timestamp HasEnded is already true.
			get { return Timer.Timestamp() > StartTimestamp && Timer.Timestamp() < EndTimestamp; }
		}

		public bool HasEnded
		{
			get { return Timer.Timestamp() >= EndTimestamp; }
		}

		public double SecondsTillStart
		{
			// Negative once the start has passed; the same holds for the two values below once
			// their timestamps pass.
			get { return StartTimestamp - Timer.Timestamp(); }
		}

		public double SecondsTillEnd
		{
			get { return EndTimestamp - Timer.Timestamp(); }
		}

		public double SecondsTillDisplayToEnds
		{
			get { return DisplayToTimestamp - Timer.Timestamp(); }
		}

		public int BackgroundGraphicsID
		{
			get { return InterEntity.Value<int>(Entity, false, TAG_TOP_BAR); }
		}

		public int PointsImageGraphicsID
		{
			get { return InterEntity.Value<int>(Entity, false, TAG_POINTS_IMG); }
		}

		public bool HasHeroRanking
		{
			get { return InterEntity.Value<bool>(Entity, false, TAG_HERO_RANK); }
		}

		public int RequiredRankScore
		{
			get { return InterEntity.Value<int>(Entity, false, TAG_REQUIRED_RANK_SCORE); }
		}

		public int MinLevel
		{
			get { return InterEntity.Value<int>(Entity, false, TAG_MIN_LEVEL); }
		}

		public int MaxLevel
		{
			get { return InterEntity.Value<int>(Entity, false, TAG_MAX_LEVEL); }
		}

		public bool ShouldBeDisplayed
		{
			get
			{
				if(GameMaster.Hero == null)
				{
					return false;
				}

				// Shown between start and display_to when the hero meets the minimum level or
				// already has a progress record for this event, so a hero below MinLevel with a
				// record still sees it.
				return Timer.Timestamp() > StartTimestamp &&
				       Timer.Timestamp() < DisplayToTimestamp &&
				       (GameMaster.Hero.Stats.Level >= MinLevel || GetHeroMiniEvent() != null);
			}
		}

		public bool ShouldShowExclamationBadge
		{
			// E.g. with the flag at 3600, an active event with 3000 seconds left shows no badge.
			get { return IsActive && SecondsTillEnd > GameMaster.Flags.QuestEventMinSecondsTillEndNewBadge; }
		}

		private readonly InterEntity _milestonesEntity;
		private readonly InterEntity _questsEntity;
		private readonly InterEntity _rewardListEntity;

		private List<MiniEventMilestoneTier> _cachedMilestones = null;
		private List<uint> _cachedQuests = null;
		private List<MiniEventRewards> _cachedRewards = null;

		private ResourceInfo _iconResource;
		private int _lastLoadedIconResourceId = 0;

		public MiniEvent(InterEntity entity) : base(entity)
		{
			_milestonesEntity = new InterEntity(Entity, false, TAG_MILESTONES);
			_questsEntity = new InterEntity(Entity, false, TAG_QUESTS);
			_rewardListEntity = new InterEntity(Entity, false, TAG_REWARDS_LIST);
		}

		public List<MiniEventMilestoneTier> GetMilestones()
		{
			if (!_milestonesEntity.IsValid)
			{
				// Dropping the cache here makes the list be rebuilt once the entity becomes valid
				// again.
				_cachedMilestones = null;
				return null;
			}

			if (_cachedMilestones == null)
			{
				BuildMilestonesCache();
			}

			return _cachedMilestones;
		}

		private void BuildMilestonesCache()
		{
			int index = 0;
			// The captured index is incremented on each call, so tiers get 0, 1, 2 in the order
			// GetChildren creates them.
			_cachedMilestones = InterEntity.GetChildren(_milestonesEntity, entity => new MiniEventMilestoneTier(entity, index++, this));
		}

		public List<MiniEventRewards> GetRewards()
		{
			if(!_rewardListEntity.IsValid)
			{
				_cachedRewards = null;
				return null;
			}

			if(_cachedRewards == null)
			{
				BuildRewardsCache();
			}

			return _cachedRewards;
		}

		private void BuildRewardsCache()
		{
			_cachedRewards = InterEntity.GetChildren(_rewardListEntity, entity => new MiniEventRewards(entity));
		}

		public bool CanAnyMilestoneBeClaimed(HeroMiniEvent heroMiniEvent)
		{
			if(heroMiniEvent == null)
			{
				return false;
			}

			var milestones = GetMilestones();
			if(milestones == null || milestones.Count == 0)
			{
				return false;
			}

			return milestones.Any(x => x.CanBeClaimed(heroMiniEvent));
		}

		public int GetLastMilestoneScoreTarget()
		{
			var milestones = GetMilestones();
			if(milestones == null || milestones.Count == 0)
			{
				return 0;
			}
			// Takes the largest count among each milestone's first requirement; e.g. tiers needing
			// 100, 250 and 500 points give 500.
			return milestones.Max(x => x.RequireItems.First().Count);
		}

		public List<uint> GetQuests()
		{
			if (!_questsEntity.IsValid)
			{
				// Unlike GetMilestones, the cached list is kept when the entity is invalid.
				return null;
			}

			if (_cachedQuests == null)
			{
				BuildQuestsCache();
			}

			return _cachedQuests;
		}

		private void BuildQuestsCache()
		{
			_cachedQuests = InterEntity.GetChildren(_questsEntity, entity => InterEntity.Value<uint>(entity, false));
		}

		[CanBeNull]
		public HeroMiniEvent GetHeroMiniEvent()
		{
			return GameMaster.World.HeroMiniEvents.Get(ID);
		}

		public EventQuest[] GetEventQuests()
		{
			return GetQuests()
				.Select(x =>
				{
					var eventQuest = new EventQuest()
					{
						MiniEvent = this,
						Quest = GameMaster.Quests.GetQuest(x, true),
						HeroMiniEvent = GetHeroMiniEvent()
					};

					if (eventQuest.HeroMiniEvent != null)
					{
						eventQuest.HeroMiniEventQuest = eventQuest.HeroMiniEvent.GetQuest((int) x);
					}

					return eventQuest;
				})
				.ToArray();
		}

		public uint GetPointsItemTemplate()
		{
			// Returns the item id of the first requirement of the first milestone, or 0 when any
			// step on that path is missing.
			var milestones = GetMilestones();
			if(milestones == null || milestones.Count == 0)
			{
				return 0;
			}
			var firstMilestone = milestones[0];
			if(firstMilestone == null)
			{
				return 0;
			}
			var requirements = firstMilestone.RequireItems;
			if(requirements == null || requirements.Count == 0)
			{
				return 0;
			}
			var firstRequirement = requirements[0];
			if(firstRequirement == null)
			{
				return 0;
			}

			return firstRequirement.ItemId;
		}

		public void SendGetMiniEventRankingRequest(System.Action<bool> finished)
		{
			HeroMiniEvent heroMiniEvent = GetHeroMiniEvent();
			// Without a progress record or with league index 0 no request is sent and finished
			// gets false at once; otherwise finished gets true from the response callback.
			if(heroMiniEvent == null || heroMiniEvent.LeagueIndex == 0)
			{
				finished(false);
				return;
			}
			GameMaster.Network.SendRequest(
				new GetMiniEventRankingRequest(heroMiniEvent.LeagueIndex, ID),
				(GetMiniEventRankingRequest request) =>
				{
					finished(true);
				},
				false, true);
		}
	}
}
