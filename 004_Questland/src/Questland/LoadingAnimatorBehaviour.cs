/*
 * Spins the transform at −360 degrees per second around Z on unscaled time, so it ignores
 * timeScale.
 */
using UnityEngine;

namespace Questland
{
    public class LoadingAnimatorBehaviour : MonoBehaviour
    {
        protected void Update() {
            transform.localEulerAngles += new Vector3(0, 0, Time.unscaledDeltaTime * ANGLES_PER_SEC);
        }

        private static float ANGLES_PER_SEC = -360;
    }
}
