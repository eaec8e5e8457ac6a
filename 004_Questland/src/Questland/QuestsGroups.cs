/*
 * Caches the static quest group records and answers queries about the ones the hero can see. The
 * list is built lazily from the data entity and keyed by the parsed group ID. A data policy drops
 * the list when that record is created or updated, so the next call rebuilds it. Queries walk the
 * hero's groups from GameMaster.World.HeroQuestsGroups, skip hidden or unavailable ones, and look
 * each remaining one up in the cache. The daily group is memoised separately and cleared on every
 * rebuild.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DataEntity;
using Tornelia.Stone;

namespace Questland
{
	public class QuestsGroups
	{
		private const string QUEST_GROUPS = "static_quest_groups";
		private List<QuestsGroup> _cachedQuestsGroups;
		/// <summary>
		/// Keeps its previous value if ToDictionary throws, for example on two groups sharing an
		/// ID. On a first build it then stays null, and Get returns null.
		/// </summary>
		private Dictionary<int, QuestsGroup> _cachedQuestsGroupsDictionary;
		private readonly InterEntity _questsGroupsListEntity;
		private QuestsGroup _dailyQuestsGroup;

		public QuestsGroups()
		{
			IDataRoot root = Di.Resolve<IDataRoot>();
			// On create or update, only the list is cleared; the next Get or GetAllAvailable
			// rebuilds the list, the dictionary and the daily group.
			root.Policies.Add(DataRoot.CreatePolicyPath(QUEST_GROUPS),
				new Policy(
					new Policy.ExecuteOnCreate(ResetCache),
					new Policy.ExecuteOnUpdate(ResetCache)));

			_questsGroupsListEntity = new InterEntity(false, "data", QUEST_GROUPS);
		}


		/// <summary>
		/// The key is a group ID: the dictionary is keyed by QuestsGroup.GroupID, and the callers
		/// below pass HeroQuestsGroup.GroupID.
		/// </summary>
		public QuestsGroup Get(int questID)
		{
			CheckAndRebuildCache();

			QuestsGroup group = null;
			if (_cachedQuestsGroupsDictionary != null)
			{
				_cachedQuestsGroupsDictionary.TryGetValue(questID, out group);
			}
			return group;
		}
		
		/// <summary>
		/// Counts quests in visible, available groups shown on the quests page that have a positive
		/// done limit and fewer completions than that limit. For example, limit 3 with 1 completion
		/// counts, while limit 0 never counts.
		/// </summary>
		public int GetQuestCount()
		{
			int completed = 0;
			HeroQuestsGroup[] allVisible = GameMaster.World.HeroQuestsGroups.GetAll();
						
			for (int h = 0; h < allVisible.Length; h++)
			{
				HeroQuestsGroup highLevelGroup = allVisible[h];
				if (highLevelGroup == null || !highLevelGroup.ShouldBeVisible)
				{
					continue;
				}
				
				QuestsGroup group = Get(highLevelGroup.GroupID);
				if (group == null || !group.IsAvailable)
				{
					continue;
				}
				
				if (group.ShouldBeVisibleInQuestsPage && group.Quests != null)
				{
					for (int g = 0; g < group.Quests.Count; g++)
					{
						QuestsGroupQuest groupQuest = group.Quests[g];
						long limit = groupQuest.DoneLimit;
						// A quest the hero has not done yet has no record: done 0 times.
						long times = groupQuest.HeroQuestsGroupQuest?.CompletedTimes ?? 0;
						if (limit > 0 && times < limit)
						{
							completed++;
						}
					}
				}
			}

			return completed;
		}

		/// <summary>
		/// Returns a new list on every call. An invalid data entity also clears the cache, so it is
		/// rebuilt once the data becomes valid again.
		/// </summary>
		public List<QuestsGroup> GetAllAvailable()
		{
			if (!_questsGroupsListEntity.IsValid)
			{
				_cachedQuestsGroups = null;
				return new List<QuestsGroup>();
			}

			CheckAndRebuildCache();
			
			HeroQuestsGroup[] allVisible = GameMaster.World.HeroQuestsGroups.GetAll();
			
			if (allVisible == null)
			{
				return new List<QuestsGroup>();
			}
			
			List<QuestsGroup> groups = new List<QuestsGroup>();
			for (int h = 0; h < allVisible.Length; h++)
			{
				HeroQuestsGroup highLevelGroup = allVisible[h];
				if (highLevelGroup == null || !highLevelGroup.ShouldBeVisible)
				{
					continue;
				}
				
				QuestsGroup group = Get(highLevelGroup.GroupID);
				if (group == null || !group.IsAvailable)
				{
					continue;
				}
				
				groups.Add(group);
			}

			return groups;
		}


		private void CheckAndRebuildCache()
		{
			if (_cachedQuestsGroups == null)
			{
				BuildCache();
			}
		}

		private void ResetCache()
		{
			_cachedQuestsGroups = null;
		}

		/// <summary>
		/// Keys that do not parse as integers are logged, returned as null and removed by the Where
		/// filter.
		/// </summary>
		private void BuildCache()
		{
			_cachedQuestsGroups = _questsGroupsListEntity.
					GetChildrenWithKeys(
						(entity, key) =>
						{
							if (!int.TryParse(key.ToString(), out int groupID))
							{
								GLog.Warning($"Could not parse QuestGroup with ket '{key}'");
								return null;
							}
							return new QuestsGroup(entity, groupID);
						}).
					Where(x => x != null).
					ToList();

			try
			{
				_cachedQuestsGroupsDictionary = _cachedQuestsGroups.ToDictionary(x => x.GroupID);
			}
			catch (Exception e)
			{
				GLog.Error($"Could not transform quests groups into dictionary", e);
			}
			
			// The daily group was taken from the previous list, so it is cleared and looked up
			// again.
			_dailyQuestsGroup = null;
		}

		
		/// <summary>
		/// Returns true as soon as any available group reports a claimable milestone, and false
		/// when there are no groups.
		/// </summary>
		public bool CanAnyMilestoneBeClaimed()
		{
			List<QuestsGroup> allStaticGroups = GetAllAvailable();
			if (allStaticGroups == null || allStaticGroups.Count == 0)
			{
				return false;
			}

			for (int g = 0; g < allStaticGroups.Count; g++)
			{
				QuestsGroup group = allStaticGroups[g];
				if (group.CanAnyMilestoneBeClaimed())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Same scan, but only groups of the given type are checked.
		/// </summary>
		public bool CanAnyMilestoneBeClaimed(QuestsGroupType type)
		{
			List<QuestsGroup> allStaticGroups = GetAllAvailable();
			if (allStaticGroups == null || allStaticGroups.Count == 0)
			{
				return false;
			}

			for (int g = 0; g < allStaticGroups.Count; g++)
			{
				QuestsGroup group = allStaticGroups[g];
				if (group.GroupType == type && group.CanAnyMilestoneBeClaimed())
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// If no available group is Daily, the field stays null, so the search runs again on the
		/// next call.
		/// </summary>
		public QuestsGroup GetDailyQuestsGroup()
		{
			if (_dailyQuestsGroup == null)
			{
				List<QuestsGroup> allStaticGroups = GetAllAvailable();
				if (allStaticGroups == null)
				{
					return null;
				}

				_dailyQuestsGroup = allStaticGroups.FirstOrDefault(x => x.GroupType == QuestsGroupType.Daily);
			}
			return _dailyQuestsGroup;
		}
		
		/// <summary>
		/// Calls to this method are dropped at compile time unless the symbol is defined.
		/// </summary>
		[Conditional("_NEVER_DEFINED_")]
		public static void LogDebug(string text)
		{
		}

		public static void LogError(string text)
		{
			GLog.Error("[QuestsGroups] ", text);
		}
	}
}
