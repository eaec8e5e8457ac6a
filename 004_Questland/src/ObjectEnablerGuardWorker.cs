/*
 * A Unity component whose Awake hook runs but does nothing.
 */
using UnityEngine;

public class ObjectEnablerGuardWorker : MonoBehaviour
{
        public void Awake()
        {
        }
}
