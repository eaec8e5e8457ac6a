/*
 * Wraps one challenge-craft record and exposes its fields, its timing checks and its
 * sub-challenges, which are built on first use. Saved progress is a nested dictionary keyed by
 * sub-challenge number, then by an int key, holding long values. It is loaded once through the
 * load delegate and written back whole through the save delegate, so the owning container must
 * call SetDelegates before any save is touched. Each SubChallengeCraft gets
 * LoadSaveForSubChallengeNumber and SaveDataForSubChallenge as callbacks, so every sub-challenge
 * read and write goes through the same cached dictionary. Completion, progress and sort order come
 * from each sub-challenge's IsCompleted and from the shared progress container's entry for this
 * ID.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class ChallengeCraft : DataObject<ChallengeCraftData>, IComparable
	{
		/// <summary>
		/// Per-craft save, loaded once by GetSavedData; later calls mutate this same instance and
		/// pass it to the save delegate.
		/// </summary>
		private Dictionary<int, Dictionary<int, long>> _savedData;
		/// <summary>
		/// Built on the first SubChallengeCrafts read and never rebuilt, so later changes to
		/// Data.SubChallenges are not picked up.
		/// </summary>
		private List<SubChallengeCraft> _cachedSubChallengeCrafts;
		/// <summary>
		/// Set on the first MainReward read and never reset.
		/// </summary>
		private Reward _cachedMainReward;
		
		private LoadChallengeCraftSave _challengeCraftLoadDataDelegate;
		private SaveChallengeCraftSave _challengeCraftSaveDataDelegate;

		public int ID
		{
			get { return Data.ID; }
		}

		public int TabID
		{
			get { return Data.TabID; }
		}
		public string Name
		{
			get { return Data.Name; }
		}

		public string Description
		{
			get { return Data.Description; }
		}

		public int Limit
		{
			get { return Data.Limit; }
		}

		public int GraphicID
		{
			get { return Data.GraphicID; }
		}
	
		public bool IsExchangeable
		{
			get { return Data.IsExchangeable; }
		}

		public bool HasCustomBackground
		{
			get { return Data.HasCustomBackground; }
		}
		
		public bool ShowRewardIcon
		{
			get { return Data.ShowRewardIcon; }
		}
		/// <summary>
		/// Returns -1 when no start time is set (StartTimestamp &lt;= 0); otherwise the signed
		/// seconds until start, negative once started. For example, start 1000 and now 1200 gives
		/// -200.
		/// </summary>
		public double SecondsToStart
		{
			get
			{
				if (!HasStartTime())
				{
					return -1;
				}

				double currentTimestamp = Timer.Timestamp();
				return Data.StartTimestamp - currentTimestamp;
			}
		}

		/// <summary>
		/// Lets GetCraftsForTab list a completed craft that has no end time one more time; that
		/// method clears the flag after listing the craft.
		/// </summary>
		public bool ShowLastTime;
		
		/// <summary>
		/// Returns -1 when there is no end time. IsEnded checks HasEndTime first, so this -1 is
		/// never read as "ended".
		/// </summary>
		public double SecondsToEnd
		{
			get
			{
				if (!HasEndTime())
				{
					return -1;
				}

				double currentTimestamp = Timer.Timestamp();
				return Data.EndTimestamp - currentTimestamp;
			}
		}

		/// <summary>
		/// With two or more sub-challenges this uses the craft's own reward. With zero or one it
		/// uses the single sub-challenge's reward when one exists, and otherwise the craft's own
		/// reward.
		/// </summary>
		public Reward MainReward
		{
			get
			{
				if (_cachedMainReward != null)
				{
					return _cachedMainReward;
				}
				
				if (!IsWithoutSubChallenges())
				{
					_cachedMainReward = DataObject<RewardData>.Create<Reward>(Data.Reward);
					return _cachedMainReward;
				}
				
				var subChallenge = GetSingleSubchallenge();
				if (subChallenge == null)
				{
					_cachedMainReward = DataObject<RewardData>.Create<Reward>(Data.Reward);
					return _cachedMainReward;
				}

				_cachedMainReward = DataObject<RewardData>.Create<Reward>(subChallenge.Data.Reward);
				return _cachedMainReward;
			}
		}

		public List<SubChallengeCraft> SubChallengeCrafts
		{
			get
			{
				if (_cachedSubChallengeCrafts != null)
				{
					return _cachedSubChallengeCrafts;
				}
				_cachedSubChallengeCrafts = new List<SubChallengeCraft>();
				// Each sub-challenge gets this craft's load and save callbacks, so its progress is
				// stored inside this craft's save dictionary.
				for (int i = 0; i < Data.SubChallenges.Count; i++)
				{
					var challengeData = Data.SubChallenges[i];
					var craft = DataObject<SubChallengeCraftData>.Create<SubChallengeCraft>(challengeData);
					craft.SetDataDelegates(LoadSaveForSubChallengeNumber, SaveDataForSubChallenge);
					_cachedSubChallengeCrafts.Add(craft);
				}
				return _cachedSubChallengeCrafts;
			}
		}

		public SubChallengeCraft GetSubChallengeCraft(int id)
		{
			var subChallengeCrafts = SubChallengeCrafts;
			for (int i = 0; i < subChallengeCrafts.Count; i++)
			{
				if (subChallengeCrafts[i].ID == id)
				{
					return subChallengeCrafts[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// A craft with no end time never counts as ended.
		/// </summary>
		public bool IsEnded()
		{
			return HasEndTime() && SecondsToEnd <= 0;
		}

		public bool HasEndTime()
		{
			return Data.EndTimestamp > 0;
		}

		public bool HasStartTime()
		{
			return Data.StartTimestamp > 0;
		}

		/// <summary>
		/// SecondsToStart returns -1 when there is no start time, so such crafts always count as
		/// begun.
		/// </summary>
		public bool HasBegan()
		{
			return SecondsToStart <= 0;
		}

		/// <summary>
		/// A Limit of 0 means unlimited. A missing progress entry counts as reached, which blocks
		/// further crafting. Example: Limit 3 and CraftsDone 3 gives true.
		/// </summary>
		public bool IsLimitReached()
		{
			if (Data.Limit == 0)
			{
				//unlimited
				return false;
			}

			var progress = GameMaster.World.ChallengeCrafts.Progresses.GetById(ID);
			if (progress == null)
			{
				Log.Message(MessageType.Warning, "Can't get progress data for challenge craft with id: ", ID);
				return true;
			}
			
			return Data.Limit <= progress.CraftsDone;
		}

		/// <summary>
		/// Must be called before any save access; without the delegates, GetSavedData returns null
		/// and saves are skipped with warnings.
		/// </summary>
		public void SetDelegates(LoadChallengeCraftSave loadDelegate, SaveChallengeCraftSave saveDelegate)
		{
			_challengeCraftLoadDataDelegate = loadDelegate;
			_challengeCraftSaveDataDelegate = saveDelegate;
		}

		/// <summary>
		/// Returns the cached dictionary if present. Otherwise it asks the load delegate for this
		/// ID; if that returns null, it creates an empty dictionary and persists it at once so
		/// later writes have a target.
		/// </summary>
		private Dictionary<int, Dictionary<int, long>> GetSavedData()
		{
			if (_savedData != null)
			{
				return _savedData;
			}
			if (_challengeCraftLoadDataDelegate == null)
			{
				Log.Message(MessageType.Warning, "Load saved data delegate in challenge craft is null");
				return null;
			}
			
			_savedData = _challengeCraftLoadDataDelegate(ID);
			if (_savedData == null)
			{
				_savedData = new Dictionary<int, Dictionary<int, long>>();
				SaveData();
			}
			return _savedData;
		}

		/// <summary>
		/// Writes the whole per-craft dictionary through the save delegate; a false result is only
		/// logged.
		/// </summary>
		private void SaveData()
		{
			if (_challengeCraftSaveDataDelegate == null)
			{
				Log.Message(MessageType.Warning, "Save Data Delegate for Challenge craft is null");
				return;
			}
			if (_savedData == null)
			{
				Log.Message(MessageType.Warning, "Can't save null as save data");
				return;
			}

			if (!_challengeCraftSaveDataDelegate(ID, _savedData))
			{
				Log.Message(MessageType.Warning, "There was a problem with saving current data");
			}
		}

		/// <summary>
		/// A single sub-challenge also counts as "without": a count of 0 or 1 returns true.
		/// </summary>
		public bool IsWithoutSubChallenges()
		{
			var count = GetCountOfSubchallenges();
			return count <= 1;
		}

		public int GetCountOfSubchallenges()
		{
			var subChallengeCrafts = SubChallengeCrafts;
			if (subChallengeCrafts == null)
			{
				return 0;
			}
			return subChallengeCrafts.Count;
		}

		/// <summary>
		/// A missing entry is created empty and saved at once, so the caller gets a live inner
		/// dictionary it can fill. Returns null only when the whole craft save is unavailable.
		/// </summary>
		private Dictionary<int, long> LoadSaveForSubChallengeNumber(int number)
		{
			var savedObject = GetSavedData();
			if (savedObject == null)
			{
				Log.Message(MessageType.Warning, "Challenge craft save is null so can't load subchallenge save");
				return null;
			}

			Dictionary<int, long> result;
			if (!savedObject.TryGetValue(number, out result))
			{
				savedObject[number] = new Dictionary<int, long>();
				SaveData();
				return savedObject[number];
			}
			
			return result;
		}

		public SubChallengeCraft GetSingleSubchallenge()
		{
			var subChallenges = SubChallengeCrafts;
			if (subChallenges == null || subChallenges.Count <= 0)
			{
				return null;
			}

			return subChallenges[0];
		}

		/// <summary>
		/// Replaces the whole entry for subID, then persists the full craft save.
		/// </summary>
		private bool SaveDataForSubChallenge(int subID, Dictionary<int, long> save)
		{
			var savedObject = GetSavedData();
			if (savedObject == null)
			{
				Log.Message(MessageType.Warning, "Challenge craft save is null so can't save subchallenge data");
				return false;
			}

			savedObject[subID] = save;
			SaveData();
			return true;
		}
		
		/// <summary>
		/// Fraction of sub-challenges completed, or 0 when this ID has no progress entry. Example:
		/// 2 of 3 complete gives about 0.667.
		/// </summary>
		public float GetProgress()
		{
			var progress = GameMaster.World.ChallengeCrafts.Progresses.GetById(ID);
			if (progress == null)
			{
				return 0.0f;
			}
			
			var subChallengeCrafts = SubChallengeCrafts;
			if (subChallengeCrafts == null)
			{
				return 0.0f;
			}
			var countOfCrafts = subChallengeCrafts.Count;
			var countOfCompleted = 0;
			for (int i = 0; i < subChallengeCrafts.Count; i++)
			{
				var subCraft = subChallengeCrafts[i];
				if (subCraft.IsCompleted())
				{
					countOfCompleted++;
				}
			}
			return (float) countOfCompleted / countOfCrafts;
		}

		/// <summary>
		/// Counts the same sub-challenges as GetProgress's numerator, and also returns 0 when there
		/// is no progress entry.
		/// </summary>
		public int GetCountOfCompletedSubchallenges()
		{
			var progress = GameMaster.World.ChallengeCrafts.Progresses.GetById(ID);
			if (progress == null)
			{
				return 0;
			}
			
			var subChallengeCrafts = SubChallengeCrafts;
			if (subChallengeCrafts == null)
			{
				return 0;
			}
			
			var countOfCompleted = 0;
			for (int i = 0; i < subChallengeCrafts.Count; i++)
			{
				var subCraft = subChallengeCrafts[i];
				if (subCraft.IsCompleted())
				{
					countOfCompleted++;
				}
			}

			return countOfCompleted;
		}
		
		/// <summary>
		/// The index is a position in the list, not a sub-challenge ID; an index out of range
		/// returns false.
		/// </summary>
		public bool IsSubChallengeComplete(int index)
		{
			var subChallengeCrafts = SubChallengeCrafts;
			if (subChallengeCrafts == null || index < 0 || index >= subChallengeCrafts.Count)
			{
				return false;
			}
			return subChallengeCrafts[index].IsCompleted();
		}
		
		/// <summary>
		/// Needs a progress entry. When that entry exists and there are no sub-challenges, the loop
		/// is empty and the result is true.
		/// </summary>
		public bool IsCompleted()
		{
			var progress = GameMaster.World.ChallengeCrafts.Progresses.GetById(ID);
			if (progress == null)
			{
				return false;
			}
			var subChallengeCrafts = SubChallengeCrafts;
			if (subChallengeCrafts == null)
			{
				return false;
			}
			
			for (int i = 0; i < subChallengeCrafts.Count; i++)
			{
				var subCraft = subChallengeCrafts[i];
				if (!subCraft.IsCompleted())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns null when there are 0 or 1 sub-challenges. Otherwise it collects the first item
		/// of each sub-challenge's main reward and skips sub-challenges that have no reward.
		/// </summary>
		public List<IItemModel> GetMainRewardsFromSubChallenges()
		{
			if (IsWithoutSubChallenges())
			{
				return null;
			}

			var subChallengeCrafts = SubChallengeCrafts;
			if (subChallengeCrafts == null)
			{
				return null;
			}
			var returnList = new List<IItemModel>();
			for (int i = 0, length = subChallengeCrafts.Count; i < length; i++)
			{
				var subChallenge = subChallengeCrafts[i];
				if (subChallenge.MainReward == null)
				{
					continue;
				}
				returnList.Add(subChallenge.MainReward.GetFirstItem);
			}
			return returnList;
		}

		/// <summary>
		/// Sorts incomplete crafts before completed ones, then by ascending SortPriority, then by
		/// ID. A null or non-ChallengeCraft argument returns 1. Example: both incomplete, with
		/// priorities 2 and 5, gives -1.
		/// </summary>
		public int CompareTo(object obj)
		{
			var challengeToCompare = obj as ChallengeCraft;
			if (challengeToCompare == null)
			{
				return 1;
			}
			
			var returnValue = IsCompleted() == challengeToCompare.IsCompleted() ? 0 : !IsCompleted() ? -1 : 1;
			returnValue = returnValue != 0 ? returnValue : Data.SortPriority == challengeToCompare.Data.SortPriority ? 0 : Data.SortPriority.CompareTo(challengeToCompare.Data.SortPriority);
			returnValue = returnValue == 0 ? ID.CompareTo(challengeToCompare.ID) : returnValue;
			return returnValue;
		}

		/// <summary>
		/// True as soon as any sub-challenge reports in progress; false when there are no
		/// sub-challenges.
		/// </summary>
		public bool IsInProgress()
		{
			var subChallenges = SubChallengeCrafts;
			if (subChallenges == null || subChallenges.Count <= 0)
			{
				return false;
			}

			for (int i = 0, length = subChallenges.Count; i < length; i++)
			{
				if (subChallenges[i].IsInProgress())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When Limit &gt; 0, formats "done/limit" (for example "2/5") into the I_LIMIT text, or
		/// returns an empty string if there is no progress entry. Otherwise it wraps the unlimited
		/// text in I_LIMIT.
		/// </summary>
		public string GetLimitText()
		{
			var result = string.Empty;
			if (Limit > 0)
			{
				var progress = GameMaster.World.ChallengeCrafts.Progresses.GetById(ID);
				if (progress != null)
				{
					var craftsDone = progress.CraftsDone;
					var limitText = string.Format("{0}/{1}", craftsDone, Limit);
					result = Lexicon.GetByTextTag("I_LIMIT", limitText);
				}
			}
			else
			{
				result = Lexicon.GetByTextTag("I_LIMIT", Lexicon.GetByTextTag("I_BARTER_UNLIMITED"));
			}

			return result;
		}
	}
}
