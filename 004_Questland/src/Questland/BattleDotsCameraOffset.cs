/*
 * Each time the object is enabled, and only while the TestDots gameplay setting is on, it moves to
 * a serialized local position and rotation; otherwise its transform is left as it is.
 */
namespace Questland
{
    using UnityEngine;

    public class BattleDotsCameraOffset : MonoBehaviour
    {
        [SerializeField]
        private Vector3 _angles;
        [SerializeField]
        private Vector3 _position;

        private void OnEnable()
        {
            if (GameplaySettings.TestDots.Get())
            {
                base.transform.localPosition = this._position;
                base.transform.localEulerAngles = this._angles;
            }
        }
    }
}
