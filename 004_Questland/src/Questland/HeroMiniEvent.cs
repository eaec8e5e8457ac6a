/*
 * Reads the hero's own progress in one mini event from a data entity: id, score, league index,
 * per-quest completion counts and milestone claim flags. The quest and milestone lists are parsed
 * on first access and then kept for the life of the instance, so later entity changes reach them
 * only through a new instance. Score change tracking compares the live score with the value saved
 * by the last notification mark.
 */
using System.Collections.Generic;
using System.Linq;
using DataEntity;

namespace Questland
{
	public class HeroMiniEvent : InfoEntityData
	{
		public class HeroMiniEventQuest
		{
			public uint Id;
			public uint CompletedTimes;
			public Quest Quest;
		}

		private const string TAG_ID = "id";
		private const string TAG_SCORE = "score";
		private const string TAG_MILESTONES = "milestones";
		private const string TAG_QUESTS = "quests";
		private const string TAG_LEAGUE_INDEX = "league_index";

		private readonly InterEntity _heroMiniEventsQuests;
		private readonly InterEntity _heroMiniEventsMilestones;

		/// <summary>
		/// Starts true, so a fresh instance reports changed points until the first notification
		/// mark.
		/// </summary>
		private bool _isNew = true;
		private List<HeroMiniEventQuest> _cachedQuests = null;
		private List<int> _cachedMilestones = null;
		private long _lastScore = 0;

		public int ID
		{
			get { return InterEntity.Value<int>(Entity, false, TAG_ID); }
		}

		public long Score
		{
			get { return InterEntity.Value<long>(Entity, false, TAG_SCORE); }
		}

		public int LeagueIndex
		{
			get { return InterEntity.Value<int>(Entity, false, TAG_LEAGUE_INDEX); }
		}

		public HeroMiniEvent(InterEntity entity) : base(entity)
		{
			_heroMiniEventsQuests = new InterEntity(Entity, false, TAG_QUESTS);
			_heroMiniEventsMilestones = new InterEntity(Entity, false, TAG_MILESTONES);
		}

		public HeroMiniEventQuest GetQuest(int id)
		{
			if(_cachedQuests == null)
			{
				BuildQuestCache();
			}
			// Id is uint and id is int, so the comparison widens both to long and a negative id
			// matches nothing, giving null.
			return _cachedQuests.Where(x => x.Id == id).FirstOrDefault();
		}

		public List<HeroMiniEventQuest> GetQuests()
		{
			if(_cachedQuests == null)
			{
				BuildQuestCache();
			}
			return _cachedQuests;
		}

		private void BuildQuestCache()
		{
			// Each child stores the quest id under key 0 and the completion count under key 1; a
			// quest id with no definition is logged but still kept, with a null Quest.
			_cachedQuests = InterEntity.GetChildren<HeroMiniEventQuest>(_heroMiniEventsQuests, entity =>
			{
				var heroQuestData = new HeroMiniEventQuest()
				{
					Id = InterEntity.Value<uint>(entity, false, 0),
					CompletedTimes = InterEntity.Value<uint>(entity, false, 1)
				};
				heroQuestData.Quest = GameMaster.Quests.GetQuest(heroQuestData.Id, true);
				if(heroQuestData.Quest == null)
				{
					GLog.Error("HeroMiniEvent could not find quest", "quest id: " + heroQuestData.Id);
				}
				return heroQuestData;
			});
		}

		public void SetMilestoneClaimed(int index)
		{
			if(_cachedMilestones == null)
			{
				BuildMilestoneCache();
			}

			if(_cachedMilestones.Count <= index)
			{
				GLog.Info("Milestone index is out of range");
				return;
			}

			// Sets the claim flag only in the cached list; IsMilestoneClaimed treats 1 as claimed.
			_cachedMilestones[index] = 1;
		}

		public bool IsMilestoneClaimed(int index)
		{
			if(_cachedMilestones == null)
			{
				BuildMilestoneCache();
			}

			if(_cachedMilestones.Count <= index)
			{
				GLog.Info("Milestone index is out of range");
				return false;
			}

			return _cachedMilestones[index] == 1;
		}

		public List<int> GetMilestones()
		{
			if(_cachedMilestones == null)
			{
				BuildMilestoneCache();
			}
			return _cachedMilestones;
		}

		private void BuildMilestoneCache()
		{
			_cachedMilestones = InterEntity.GetChildren(_heroMiniEventsMilestones,
				entity => InterEntity.Value<int>(entity, false));
		}

		public bool HasPointsChanged()
		{
			// True before the first mark, or when the score rose since then; e.g. marked at 120, a
			// score of 150 gives true and a score of 120 gives false.
			return _isNew || _lastScore < Score;
		}

		public void MarkProgressNotificationShown()
		{
			_isNew = false;
			_lastScore = Score;
		}
	}
}
