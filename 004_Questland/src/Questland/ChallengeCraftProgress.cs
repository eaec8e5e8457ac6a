/*
 * Wraps progress for one craft from network data: the number of crafts done and a bit mask of
 * completed sub-challenges. A container keys these entries by craft ID for lookup.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class ChallengeCraftProgress : DataObject<ChallengeCraftProgressData>
	{
		public int ID { get { return Data.ID; } }

		public int CraftsDone { get { return Data.CraftsDone; } }

		/// <summary>
		/// Sub-challenge numbers are 1-based: number 1 tests bit 0, and number 3 tests bit 2 (mask
		/// value 4). A mask of 5 marks numbers 1 and 3 as done.
		/// </summary>
		public bool IsCompleted(int subChallengeData)
		{
			return (Data.SubChallengeProgress & (1 << (subChallengeData - 1))) > 0; 		
		}
		
		/// <summary>
		/// Sets the bit in the local data only; this method neither sends nor saves it.
		/// </summary>
		public void SetAsDone(int number)
		{
			Data.SubChallengeProgress = (1 << (number - 1)) | Data.SubChallengeProgress;
		}
	}
	
	public class ChallengeCraftProgresses : DictionaryMultiDataContainer<ChallengeCraftProgress, ChallengeCraftProgressData>
	{
		protected override bool AreSame(ChallengeCraftProgressData a, ChallengeCraftProgressData b)
		{
			return a.ID == b.ID;
		}

		protected override ChallengeCraftProgress Create(ChallengeCraftProgressData data)
		{
			return DataObject<ChallengeCraftProgressData>.Create<ChallengeCraftProgress>(data);
		}

		/// <summary>
		/// Returns null when no entry has this ID.
		/// </summary>
		public ChallengeCraftProgress GetById(int id)
		{
			ChallengeCraftProgress result;
			DictObjects.TryGetValue(id, out result);
			return result;
		}

		protected override long DataKey(ChallengeCraftProgressData data)
		{
			return data.ID;
		}
	}
}
