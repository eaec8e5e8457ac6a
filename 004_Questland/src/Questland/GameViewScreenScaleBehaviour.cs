using UnityEngine;

namespace Questland
{
    public class GameViewScreenScaleBehaviour : MonoBehaviour
    {
        [SerializeField]
        private bool _changePosition;

        [SerializeField]
        private Vector3 _scaleOnPhones = Vector3.one;

        [SerializeField]
        private Vector3 _positionOnPhones = Vector3.zero;

        private void Awake()
        {
            // The phone scale and position are left out on a tablet, as the tablet assets are chosen.
            if (ResourceLoader.IsTablet())
            {
                return;
            }
            gameObject.transform.localScale = _scaleOnPhones;
            if (_changePosition)
            {
                gameObject.transform.localPosition = _positionOnPhones;
            }
        }
    }
}
