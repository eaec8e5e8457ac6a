/*
 * Gives access to the numbered talent configurations under one entity. The constants mark 1 to 3
 * as PvE configurations and 4 as PvP.
 */
using DataEntity;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class TalentConfigs : InfoEntityData
	{
		public const int MAX_CONFIG_NUMBER = 4;
		public const int MAX_PVE_CONFIG_NUMBER = 3;
		public const int PVP_CONFIG = 4;
		public const int MIN_CONFIG_NUMBER = 1;

		public TalentConfigs(InterEntity entity) : base(entity)
		{
		}

		public TalentConfig GetConfiguration(int number)
		{
			// Builds a new wrapper for the child keyed by number on every call; the number is not
			// range-checked.
			var e = new InterEntity(Entity, false, number);
			return new TalentConfig(number, e);
		}
		
		public void SwapTalent(GearItem talent, int configNo, System.Action onFinish)
		{
			var conf = GetConfiguration(configNo);
			if (conf != null)
				conf.SwapTalent(talent, onFinish);
			else if (onFinish != null)
				CallGuard.Invoke(onFinish);
		}
	}
}
