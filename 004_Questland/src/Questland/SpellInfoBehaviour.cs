/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Questland.MVC;

namespace Questland
{
	public class SpellInfoBehaviour : MonoBehaviour
	{
	}
}
