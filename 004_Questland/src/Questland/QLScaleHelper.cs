/*
 * Declares an empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Questland
{
    public class QLScaleHelper : MonoBehaviour
    {

    }
}
