/*
 * Launches a loot coin with a random push when it is enabled. The vertical push lies between the
 * minimum and maximum y, and the horizontal magnitude between the minimum and maximum x, with a
 * random sign. Random.Range(0, 2) on ints yields 0 or 1, so each direction is equally likely. The
 * 2D body gets an impulse, while the 3D body gets a force in Force mode.
 */
using UnityEngine;

namespace Questland
{
    public class LootCoinBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Rigidbody2D _body;

        [SerializeField] 
        private Rigidbody _body3D;

        [SerializeField]
        private Vector2 _minForce;

        [SerializeField]
        private Vector2 _maxForce;

        private void OnEnable()
        {
            var velocityForceY = Random.Range(_minForce.y, _maxForce.y);

            var velocityForceX = Random.Range(_minForce.x, _maxForce.x);
            velocityForceX *= Random.Range(0, 2) == 1 ? 1 : -1;

            if (_body != null) {
                _body.AddRelativeForce(new Vector2(velocityForceX, velocityForceY), ForceMode2D.Impulse);
            }
            if (_body3D != null) {
                _body3D.AddRelativeForce(new Vector3(velocityForceX, velocityForceY, 0f), ForceMode.Force);
            }
        }

        private void Update()
        {
            // For a 2D body, only rotation around z is kept, and any x or y tilt is cleared every
            // frame.
            if (_body != null)
                transform.localEulerAngles = new Vector3(0f, 0f, transform.localEulerAngles.z);
        }
    }
}
