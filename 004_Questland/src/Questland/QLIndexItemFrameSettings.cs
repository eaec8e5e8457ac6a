/*
 * Asset holding the item and orb sprite sets and the two points text colors used by
 * QLIndexItemFrame.
 */
using UnityEngine;

namespace Questland
{
	public class QLIndexItemFrameSettings : ScriptableObject
	{
		public QLIndexItemFrameSpritesSet ItemsSprites;
		public QLIndexItemFrameSpritesSet OrbsSprites;

		public Color InactiveTextColor = Color.black;
		public Color ActiveTextColor = Color.white;
	}
}
