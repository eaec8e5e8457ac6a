namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// How a defender took a hit: Normal, or Dodge when the log holds "-dodge".
	/// </summary>
	public enum DefenseType
	{
		Normal = 0,
		Dodge
	}
}
