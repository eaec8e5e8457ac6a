/*
 * Wraps the data for one daily-points reward. It exposes the reward's values and item, and builds
 * a claimable Reward from its currency and item. The taken state is kept as one bit per reward
 * number in the hero's mask.
 */
namespace Questland
{
	using Tornelia.Stone.Network;

	public class DailyPointsReward : DataObject<DailyPointsRewardData>
	{
		public int Number { get { return Data.Number; } }
		public bool IsTaken
		{
			// Reward number n uses bit n-1, so number 3 tests mask & 4; the getter reads the Stats
			// mask while the setter ORs into the Data mask.
			get { return (GameMaster.Hero.Stats.DailyTasksTaken & (1 << (Data.Number - 1))) > 0; }
			set { GameMaster.Hero.Data.DailyTasksTaken |= 1 << (Data.Number-1); }
		}
		public int RequiredPoints { get { return Data.RequiredPoints; } }
		public int Premium { get { return Data.Premium; } }
		public int Gold { get { return Data.Gold; } }
		public bool HasItemReward { get { return Data.RewardItem != null && Data.RewardItem.TemplateID != 0; } }

		public FeatureType FeatureRequire()
		{
			return GameMaster.World.FeaturesUnlock.TemplateIDToFeatureType(Data.RewardItem.TemplateID);
		}

		public GearItem GetItem()
		{
			return DataObject<ItemData>.Create<GearItem>(Data.RewardItem);
		}


		public Reward CurrentReward()
		{
            // Once the bit is set, no Reward is built.
            if (IsTaken)
                return null;

			var data = new RewardData { Premium = Premium, Gold = Gold };
			var item = this.GetItem();

			if (item != null)
				data.CustomItems.Add(item.Data);

			return DataObject<RewardData>.Create<Reward>(data);
		}
	}
}
