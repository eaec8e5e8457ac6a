/*
 * Marks a scene object with the battle location it belongs to.
 */
using Tornelia.Questland.Battle;
using UnityEngine;

namespace Questland
{
	public class FogOfWarBehaviour : MonoBehaviour
	{
		public BattleLocationType Location;
	}
}
