/*
 * Destroys its GameObject after _delay seconds on each enable, or at once when DestroySelf is
 * called.
 */
using UnityEngine;

namespace Questland
{
    public class ObjectDestroyer : MonoBehaviour
    {
        [SerializeField]
        private float _delay;
        
        public void OnEnable()
        {
            // A zero or negative delay starts no timer.
            if (_delay > 0.0f)
            {
                Destroy(gameObject, _delay);
            }
        }

        public void DestroySelf()
        {
            Destroy(gameObject);
        }
    }
}
