/*
 * Holds the hero's pet configurations; each lookup wraps the child entity at the given number in a
 * new PetConfig.
 */
using DataEntity;

namespace Questland
{
	public class PetConfigs : InfoEntityData
	{
		public const int MAX_CONFIG_NUMBER = 4;
		
		public PetConfigs(InterEntity entity) : base(entity)
		{
		}
		
		public PetConfig GetConfiguration(int number)
		{
			var petConfigEntity = new InterEntity(Entity, false, number);
			return new PetConfig(number, petConfigEntity);
		}

		public void SwapPet(GearItem pet, int confifNo)
		{
			var config = GetConfiguration(confifNo);
			if(config != null) config.SwapPet(pet);
		}
	}
}
