/*
 * Keeps all challenge crafts keyed by ID, along with their tabs and progress entries. It owns the
 * combined save for every craft (craft ID, then sub-challenge, then int key, mapped to a long),
 * read lazily from GameplaySettings.ChallengeCraftSave. Each craft it creates receives
 * LoadDelegate and SaveDelegate, so the craft's own save is one slice of this dictionary. Every
 * write first drops entries for craft IDs not currently loaded, then stores the whole structure.
 * It also filters crafts for a tab by start time, end time and completion.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
	public class ChallengeCrafts : DictionaryMultiDataContainer<ChallengeCraft, ChallengeCraftData>
	{
		public readonly ChallengeCraftTabs Tabs = new ChallengeCraftTabs();
		public readonly ChallengeCraftProgresses Progresses = new ChallengeCraftProgresses();
        
		/// <summary>
		/// Null until first access; RemoveAllObjects resets it so the next access reads the
		/// settings again.
		/// </summary>
		private Dictionary<int, Dictionary<int, Dictionary<int, long>>> _savedData;
        
		protected override bool AreSame(ChallengeCraftData a, ChallengeCraftData b)
		{
			return a.ID == b.ID;
		}

		/// <summary>
		/// Wiring the delegates here is what connects each craft's save to the shared store.
		/// </summary>
		protected override ChallengeCraft Create(ChallengeCraftData data)
		{
			var craft = DataObject<ChallengeCraftData>.Create<ChallengeCraft>(data);
			craft.SetDelegates(LoadDelegate, SaveDelegate);
			return craft;
		}

        
		/// <param name="id">challengeCraftId</param>
		/// <param name="save">subChallenge => subObjectiveId => amount of items progress</param>
		private bool SaveDelegate(int id, Dictionary<int, Dictionary<int, long>> save)
		{
			var savedData = GetSavedData();
			if (savedData == null)
			{
				Log.Message(MessageType.Warning, "Can't get save object for all challenge crafts");
				return false;
			}
            
			savedData[id] = save;
			SaveData();
			return true;
		}

		/// <summary>
		/// A missing entry is created empty and saved. The returned instance is the one stored in
		/// savedData, so the craft's later changes land in the shared structure.
		/// </summary>
		private Dictionary<int, Dictionary<int, long>> LoadDelegate(int id)
		{
			var savedData = GetSavedData();
			if (savedData == null)
			{
				Log.Message(MessageType.Warning, "Can't get save object for all challenge crafts");
				return null;
			}
            
			Dictionary<int, Dictionary<int, long>> save;
			if (!savedData.TryGetValue(id, out save))
			{
				savedData[id] = new Dictionary<int, Dictionary<int, long>>();
				SaveData();
				return savedData[id];
			}
			return save;
		}

		/// <summary>
		/// Removes saves whose craft ID is not in DictObjects. Keys are gathered first and removed
		/// in a second pass. When no crafts are loaded, this clears every saved craft.
		/// </summary>
		private void RemoveAllNotPreservedChallengesFromSavedData(Dictionary<int, Dictionary<int, Dictionary<int, long>>> savedData)
		{
			if (savedData == null)
			{
				Log.Message(MessageType.Warning, "Can't remove old saves save data is null");
				return;
			}

			if (savedData.Count == 0)
			{
				return;
			}

			var indexesToRemove = new List<int>();
			foreach (var save in savedData.Each())
			{
				if (DictObjects.ContainsKey(save.Key))
				{
					continue;
				}
				
				indexesToRemove.Add(save.Key);
			}

			for (int i = 0; i < indexesToRemove.Count; i++)
			{
				var indexToRemove = indexesToRemove[i];
				savedData.Remove(indexToRemove);
			}
		}

		private Dictionary<int, Dictionary<int, Dictionary<int, long>>> GetSavedData()
		{
			if (_savedData != null)
			{
				return _savedData;
			}

			_savedData = GameplaySettings.ChallengeCraftSave.Get();
			return _savedData;
		}

		/// <summary>
		/// Prunes stale craft IDs, then writes the whole structure back to settings.
		/// </summary>
		private void SaveData()
		{
			if (_savedData == null)
			{
				Log.Message(MessageType.Warning, "Save data is null and cannot be serialized");
				return;
			}
            
			RemoveAllNotPreservedChallengesFromSavedData(_savedData);
			GameplaySettings.ChallengeCraftSave.Set(_savedData);
		}

		/// <summary>
		/// Keeps crafts in the tab that have begun and not ended. A completed craft with no end
		/// time is hidden unless ShowLastTime is set; the flag is cleared once the craft is listed,
		/// so it appears one last time. The result is sorted with ChallengeCraft.CompareTo.
		/// </summary>
		public List<ChallengeCraft> GetCraftsForTab(int tabID)
		{
			var returnList = new List<ChallengeCraft>();
			var challengeCrafts = new List<ChallengeCraft>(DictObjects.Values); 
			for (int i = 0; i < challengeCrafts.Count; i++)
			{
				var craft = challengeCrafts[i];
				if (craft.TabID == tabID && craft.HasBegan() && !craft.IsEnded())
				{
					if (craft.IsCompleted() && !craft.HasEndTime() && !craft.ShowLastTime)
					{
						continue;
					}
					
					returnList.Add(craft);
					if (craft.ShowLastTime)
					{
						craft.ShowLastTime = false;
					}
				}
			}
			returnList.Sort();
			return returnList;
		}

		protected override long DataKey(ChallengeCraftData data)
		{
			return data.ID;
		}

		/// <summary>
		/// Clears the cached save so it is reloaded from settings after crafts are replaced.
		/// </summary>
		public override void RemoveAllObjects()
		{
			_savedData = null;
			base.RemoveAllObjects();
		}

		public ChallengeCraft GetById(int challengeCraftId)
		{
			ChallengeCraft craft;
			DictObjects.TryGetValue(challengeCraftId, out craft);
			return craft;
		}

		/// <summary>
		/// A craft is active once begun, and stays active until its end time passes; a craft
		/// without an end time stays active indefinitely.
		/// </summary>
		public List<int> GetIdsOfActiveChallengeCrafts()
		{
			var returnList = new List<int>();
			var challengeCrafts = new List<ChallengeCraft>(DictObjects.Values); 
			for(int i = 0, length = challengeCrafts.Count; i < length; i++)
			{
				var craft = challengeCrafts[i];
				if (craft.HasBegan())
				{
					if (!craft.HasEndTime() || (craft.HasEndTime() && !craft.IsEnded()))
					{
						returnList.Add(craft.ID);
					}					
				}
			}
			return returnList;
		}
		/// <summary>
		/// Unlike GetCraftsForTab, this lists only time-limited crafts and does no completion
		/// filtering or sorting.
		/// </summary>
		public List<ChallengeCraft> GetActiveEventCraftsForTab(int tabID)
		{
			var returnList = new List<ChallengeCraft>();
			var challengeCrafts = new List<ChallengeCraft>(DictObjects.Values);
			for (int i = 0, length = challengeCrafts.Count; i < length; i++)
			{
				var craft = challengeCrafts[i];
				if (craft.TabID != tabID)
				{
					continue;
				}
				if (craft.HasBegan() && craft.HasEndTime() && !craft.IsEnded())
				{
					returnList.Add(craft);
				}
			}
			return returnList;
		}
	}
}
