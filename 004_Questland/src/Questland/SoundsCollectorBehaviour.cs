/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace Questland
{
    public class SoundsCollectorBehaviour : MonoBehaviour
    {

    }
}
