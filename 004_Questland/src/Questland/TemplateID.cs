using Tornelia.Questland.Items;

namespace Questland
{
	/// <summary>
	/// Template IDs of the rewards that are no items: gold, premium currency and experience. They
	/// are the negative IDs of Reward, so they never clash with real item template IDs.
	/// </summary>
	public enum TemplateID
	{
		ResourceGold = Reward.GOLD_ID,
		ResourcePremium = Reward.PREMIUM_ID,
		ResourceExp = Reward.EXP_ID
	}
}
