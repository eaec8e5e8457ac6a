namespace Questland
{
	/// <summary>
	/// The barber shop's tabs: one group of body parts (or colours) each. Head is the value of a tab
	/// no group was given to.
	/// </summary>
	public enum BodyPartGroup
	{
		Head,
		Eyes,
		Eyebrows,
		Nose,
		Hair,
		Facial,
		Special,
		HairColor,
		SkinColor,
		Unknown,
	}
}
