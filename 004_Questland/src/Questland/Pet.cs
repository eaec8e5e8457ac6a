/*
 * Plain data holder for one pet's name, rank, quality, ids and selection.
 */
namespace Questland
{
	public class Pet
	{
		public string Name;
		public int Rank;
		public GearItem.ItemQuality Quality;
		public uint WonPetID;
		public bool Selected;
		public string PrefabName;
	}
}
