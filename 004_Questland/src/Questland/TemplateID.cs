namespace Questland
{
	/// <summary>
	/// Template IDs of the rewards that are no items: gold, premium currency and experience. They
	/// are the negative IDs of Reward, so they never clash with real item template IDs.
	/// </summary>
	public enum TemplateID
	{
		ResourceGold = Tornelia.Questland.Items.Reward.GOLD_ID,
		ResourcePremium = Tornelia.Questland.Items.Reward.PREMIUM_ID,
		ResourceExp = Tornelia.Questland.Items.Reward.EXP_ID
	}
}
