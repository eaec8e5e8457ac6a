/*
 * Unity asset, created from the editor menu, listing BoostConfig entries where index 0 serves
 * level 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	[Serializable]
	[CreateAssetMenu(menuName = "Questland/Boost/Config/Normal Boost")]
	public class BoostSet : ScriptableObject
	{
		public List<BoostConfig> Configs;
	}
}
