/*
 * Turns objects on and off by how far they are ahead of a camera shared by all instances. It
 * measures distance along the z axis only. Each frame, an object more than 5 units behind the
 * camera is deactivated. When far-culling is on, the renderer, animator and child objects are
 * switched as the object crosses FarDistance. Nothing runs until SetCamera supplies the camera.
 */
using UnityEngine;

namespace Questland
{
	public class DistanceEnabler : MonoBehaviour
	{
        /// <summary>
        /// One camera for every instance; DistanceEnablerOptimized reads it too.
        /// </summary>
        public static Camera _camera = null;
        [SerializeField] public float FarDistance = 100f;
        [SerializeField] private bool _disableFar = true;
        /// <summary>
        /// Last applied visibility, so components are only switched when it changes.
        /// </summary>
        private bool _enabled = true;
        [SerializeField] private bool _randomizeAnimatorStartTime = true;

        private void Start()
        {
            // Starts the animator at a random phase so copies of the same prop don't move in step.
            EnableAnimator();
        }

	    private void Update ()
		{		    
            if (_camera == null) return;

            // Only z is compared: an object at z 120 with the camera at z 10 gives 110, past the
            // default 100, so it is hidden.
            float distance = transform.position.z - _camera.transform.position.z;

            if (distance < -5f)
            {
                // Once inactive, this component's Update no longer runs, so only other code can
                // bring the object back.
                gameObject.SetActive(false);
                return;
            }

            if (!_disableFar) return;

            bool newEnabled = distance < FarDistance;

		    if (newEnabled == _enabled) return;
		    _enabled = newEnabled;

            Renderer r = GetComponent<Renderer>();
            if (r != null)
            {
                r.enabled = _enabled;
            }
            
		    EnableAnimator();

		    foreach (Transform child in transform)
		    {
		        child.gameObject.SetActive(_enabled);
		    }
		}

        public static void SetCamera(Camera camera)
        {
            _camera = camera;
        }

	    private void EnableAnimator()
	    {
	        Animator animator = GetComponent<Animator>();
	        if (animator != null)
	        {
	            animator.enabled = _enabled;
	            if (_randomizeAnimatorStartTime && animator.enabled)
	            {
                    // Restarts layer 0 at a random normalized time between 0 and 1.
                    animator.Play(0, 0, Random.Range(0f, 1f));
	            }
            }
	    }
	}
}
