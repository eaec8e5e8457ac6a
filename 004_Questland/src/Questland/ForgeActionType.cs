namespace Questland
{
	/// <summary>
	/// What a running forge action does: extract magic from a gem, or research.
	/// </summary>
	public enum ForgeActionType
	{
		Research,
		MagicExtraction,
	}
}
