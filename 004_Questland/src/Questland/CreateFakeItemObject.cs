using UnityEngine;

namespace Questland
{
	/// <summary>
	/// Makes a stand-in object for an item worn by a body, for builds without the item's art.
	/// </summary>
	public delegate GameObject CreateFakeItemObject(GearItem item);

	/// <summary>
	/// Makes a stand-in object for one body part of the hero's look, for builds without its art.
	/// </summary>
	public delegate GameObject CreateFakeLookItemObject(HeroBody.Element element, int partId);
}
