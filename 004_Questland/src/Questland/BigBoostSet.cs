/*
 * Unity asset, created from the editor menu, that holds a list of BigBoostConfig entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	[Serializable]
	[CreateAssetMenu(menuName = "Questland/Boost/Config/Big Boost")]
	public class BigBoostSet : ScriptableObject
	{
		public List<BigBoostConfig> Configs;
	}
}
