/*
 * Shows a memory warning icon on request, pulses its scale three times, and hides it once more
 * than 30 seconds of unscaled time pass without another request. Awake hides both the icon and
 * this GameObject, so Update and the coroutine can only run after something else reactivates the
 * object. ShowWarning resets the quiet timer that Update counts up.
 */
using System.Collections;
using UnityEngine;

namespace Questland
{
    public class MemoryWarningBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject _icon;
        private bool _isAnimating;
        private float _timeWithoutWarning;
        private const float MIN_TIME_WITHOUT_WARNING = 30f;

        private void Awake()
        {
            _icon.SetActive(false);
            gameObject.SetActive(false);
        }

        public void ShowWarning()
        {
            _icon.SetActive(true);

            // The flag stops pulses from overlapping; a warning that arrives mid-animation only
            // makes the icon active and resets the timer.
            if (!_isAnimating)
            {
                StartCoroutine(PerformAnimation());
            }

            _timeWithoutWarning = 0.0f;
        }

        private void HideWarning()
        {
            if (_icon.activeSelf)
            {
                _icon.SetActive(false);
            }
        }

        private IEnumerator PerformAnimation()
        {
            _isAnimating = true;

            // Each pulse takes 0.25 s of real time (0.15 s at double scale, 0.1 s at normal
            // scale), so the whole animation takes about 0.75 s.
            for (int i = 0; i < 3; ++i)
            {
                _icon.transform.localScale = Vector3.one * 2f;
                yield return new WaitForSecondsRealtime(0.15f);
                _icon.transform.localScale = Vector3.one * 1f;
                yield return new WaitForSecondsRealtime(0.1f);
            }

            _isAnimating = false;
        }

        private void Update()
        {
            // Once the limit passes, the timer stops growing and the icon stays hidden until
            // ShowWarning sets the timer back to zero.
            if (_timeWithoutWarning > MIN_TIME_WITHOUT_WARNING)
            {
                HideWarning();
            }
            else
            {
                _timeWithoutWarning += Time.unscaledDeltaTime;
            }
        }
    }
}
