/*
 * Keeps a dictionary of quest records from the static quest list, keyed by parsed quest ID. It is
 * built on the first Get and rebuilt in full whenever the data policy reports the list created or
 * updated. Keys that do not parse are logged and skipped.
 */
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone;

namespace Questland
{
	public class QuestsNew
	{
		private const string QUESTS = "static_quests_list_new";
		private Dictionary<int, QuestNew> _cachedQuests;
		private readonly InterEntity _questsListEntity;

		public QuestsNew()
		{
			IDataRoot root = Di.Resolve<IDataRoot>();
			root.Policies.Add(DataRoot.CreatePolicyPath(QUESTS),
				new Policy(
					new Policy.ExecuteOnCreate(BuildCache),
					new Policy.ExecuteOnUpdate(BuildCache)));

			_questsListEntity = new InterEntity(false, "data", QUESTS);
		}


		public QuestNew Get(int id)
		{
			CheckAndRebuildCache();
			return _cachedQuests.TryGetOrDefault(id);
		}


		private void CheckAndRebuildCache()
		{
			if (_cachedQuests == null)
			{
				BuildCache();
			}
		}

		private void BuildCache()
		{
			_cachedQuests = new Dictionary<int, QuestNew>();
			_questsListEntity.GetChildrenWithKeys(CreateQuestInfo);
			GLog.Info("Found: " + _cachedQuests.Count + " quests");
		}

		/// <summary>
		/// Used only for its side effect of filling the cache; BuildCache ignores the returned
		/// value.
		/// </summary>
		private int CreateQuestInfo(InterEntity entity, object key)
		{
			if (!int.TryParse(key.ToString(), out int questID))
			{
				GLog.Warning($"Could not parse Quest with key '{key}'");
				return 0;
			}

			// A repeated ID overwrites the earlier entry.
			_cachedQuests[questID] = new QuestNew(entity, questID);
			return 0;
		}
	}
}
