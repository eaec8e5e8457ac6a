/*
 * Empty MonoBehaviour base exposing a virtual, overridable no-op Reset.
 */
using UnityEngine;

namespace Questland
{
    public class DistanceEnablerBase : MonoBehaviour
    {
        public virtual void Reset()
        {
           
        }
    }
}
