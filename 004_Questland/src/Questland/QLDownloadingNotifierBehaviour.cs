/*
 * Shows a spinning indicator while the network layer reports connectivity in use, fading its
 * images in after a short delay, and hides it when that use stops. While the indicator is shown,
 * it also displays the last network error with its HTTP code. After an error is seen, the
 * show/hide decisions and error refresh freeze for ERROR_VISIBLE_DURATION seconds of real time.
 * Unscaled time is used throughout, so it keeps working when the game's time scale is zero.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLDownloadingNotifierBehaviour : MonoBehaviour {
        [SerializeField] private GameObject _mainObject;
        [SerializeField] private Image[] _images;

        [SerializeField] private GameObject _networkProblemNotifier;
        [SerializeField] private Transform _rotateObject;
        [SerializeField] private float _anglesPerSec;

        [SerializeField] private TextMeshProUGUI _errorMessage;
        [SerializeField] private GameObject _errorContainer;

        private TweenBase _animation;

        private void Update() {
            //Rotate if shown
            if (_mainObject.activeSelf) {
                // Rotation runs every frame the main object is active, even during the freeze
                // below, at _anglesPerSec degrees per real second.
                _rotateObject.localEulerAngles += new Vector3(0f, 0f, Time.unscaledDeltaTime * _anglesPerSec);
            }

            //Cancel show if not using network anymore
            if (Time.realtimeSinceStartup - _activationTimestamp < ERROR_VISIBLE_DURATION) {
            	return;
            }
            
            var using_network = GameMaster.Network.IsUsingConnectivity();

            if (using_network && !_mainObject.activeSelf) {
                ScheduleShow();
            } else if (!using_network && _mainObject.activeSelf) {
                CancelShow();
            }

            //Show error code if has network problem
            if (!_mainObject.activeSelf) {
                return;
            }

            var error = GameMaster.Network.GetLastNetworkProblem();
            _networkProblemNotifier.ChangeActive(error != null && error.IsError());

            if (error != null && error.IsError()) {
                // Every frame that still reports an error pushes the freeze window forward, so the
                // message stays up for at least 3 s after the last one.
                _activationTimestamp = Time.realtimeSinceStartup;
                
                _errorContainer.Activate();
                // Example: error "Timeout" with code 504 gives "Timeout [504] Please check your
                // internet connection."; an HTTPCode of 0 leaves out the bracket.
                _errorMessage.text = (error.Error ?? string.Empty)
                                     + (error.HTTPCode != 0 ? string.Format(HTTP_CODE_FORMAT, error.HTTPCode) : string.Empty);
                _errorMessage.text += " Please check your internet connection.";
            } else {
                _errorContainer.Deactivate();
            }
        }

        private const string HTTP_CODE_FORMAT = " [{0}]";
        
        private void RemoveDelayedActions() {
            TweensManager.RemoveAnimation(_animation);
            _animation = null;
        }

        private float _activationTimestamp;
        private const float ERROR_VISIBLE_DURATION = 3f;
                
        /// <summary>
        /// Any running fade is removed first. Each image then fades from its current alpha to 1,
        /// all at once, after a 0.5 s delay and over 1 s, so a repeat show carries on from a
        /// partial fade instead of jumping.
        /// </summary>
        private void ScheduleShow() {
            RemoveDelayedActions();

            _mainObject.Activate();

            var animations = new List<TweenBase>();
            for (int i = 0; i < this._images.Length; i++) {
                animations.Add(new TweenImageAlpha(_images[i], _images[i].color.a, 1f) {
                    Delay = 0.5f,
                    Time = 1f,
                    UnscaledTime = true
                });
            }

            _animation = new TweenConcurrent(animations);
            _animation.Play();
        }

        /// <summary>
        /// Removing the tween first stops it from raising alpha again after the reset. Images are
        /// set to transparent white, which replaces any tint they had.
        /// </summary>
        private void CancelShow() {
            RemoveDelayedActions();

            for (int i = 0; i < this._images.Length; i++) {
                _images[i].color = new Color(1f, 1f, 1f, 0f);
            }

            _mainObject.Deactivate();
        }
    }
}
