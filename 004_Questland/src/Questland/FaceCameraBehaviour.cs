/*
 * Gives sprite objects a shared camera-facing yaw. FaceCameraCalulation computes the camera's
 * heading once and caches it in a static field. Each instance's Update copies only the cached y
 * angle into its own rotation, keeping x and z. FaceCameraBehaviourOptimized reads the same cache.
 */
using UnityEngine;

namespace Questland
{
    public class FaceCameraBehaviour : MonoBehaviour
    {
        public static Camera _battleCamera = null;
        public static bool InBattle = false;
        public static Vector3 _cachedLookRotation = Vector3.zero;

        protected void Update()
        {
            if (_battleCamera != null)
            {
                Vector3 eulerAngles = transform.eulerAngles;
                eulerAngles.y = _cachedLookRotation.y; 
                transform.eulerAngles = eulerAngles;
            }
        }

        public static void FaceCameraCalulation()
        {
            // Outside battle or without a camera, the cache keeps its last value.
            if (!InBattle || _battleCamera == null) return;

            _cachedLookRotation = Quaternion.LookRotation(_battleCamera.transform.forward).eulerAngles;
        }

        public static void SetCamera(Camera battleCamera)
        {
            _battleCamera = battleCamera;
        }
    }
}
