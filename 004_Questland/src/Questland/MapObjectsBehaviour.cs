/*
 * Declares no members; it only inherits ExtendedMonoBehaviour behaviour.
 */
using UnityEngine;

namespace Questland
{
	public class MapObjectsBehaviour : ExtendedMonoBehaviour
	{
	}
}
