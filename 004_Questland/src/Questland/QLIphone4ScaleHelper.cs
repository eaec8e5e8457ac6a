/*
 * Component with no members; it adds no behaviour to its GameObject.
 */
using UnityEngine;

namespace Questland
{
	public class QLIphone4ScaleHelper : MonoBehaviour
	{
	}
}
