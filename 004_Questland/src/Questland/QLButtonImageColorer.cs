/*
 * Sets the alpha of the Image on its own GameObject, queuing calls made before Awake in _onLoaded
 * and replaying them in order once the Image has been fetched.
 */
using System;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLButtonImageColorer : MonoBehaviour {
        private Action _onLoaded;
        private bool _isLoaded;
        private Image  _image;

        private void Awake() {
            _image = GetComponent<Image>();
            if (_image == null) {
                Log.Message(MessageType.Warning, "Can't get button image to color");
            }

            _isLoaded = true;
            _onLoaded?.Invoke();
        }

        public void SetAlpha(float alpha) {
            if (!_isLoaded) {
                _onLoaded += () => SetAlpha(alpha);
                return;
            }

            // Changes below 0.01 are skipped, so repeated equal calls do not reassign the color.
            if (GMath.AlmostEquals(_image.color.a, alpha, 0.01f)) {
                return;
            }

            var tempColor = _image.color;
            tempColor.a = alpha;
            _image.color = tempColor;
        }
    }
}
