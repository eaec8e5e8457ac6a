/*
 * Keeps this object positioned over a target transform, converting between canvas and world
 * coordinates through QLUIUtils depending on whether the target is on the UI layer. The target is
 * found by name, the camera defaults to Camera.main and the canvas rect comes from
 * GameMaster.Switcher, and this lookup runs again whenever any of the three is missing. The
 * position updates on enable and Start, and also in Update and/or LateUpdate as the two flags
 * choose.
 */
using UnityEngine;

namespace Questland
{
    public class UIFollowTransform : MonoBehaviour
    {
        /// <summary>
        /// Looked up with GameObject.Find, which only finds active objects and returns the first
        /// match.
        /// </summary>
        [SerializeField] private string _transformToFollowName;
        [SerializeField] private bool _followZTransform;
        [SerializeField] private bool _onUpdate = false;
        /// <summary>
        /// Clearing on disable forces a new lookup on the next enable, so a new object with the
        /// same name is picked up.
        /// </summary>
        [SerializeField] private bool _removeTargetsOnDisable = true;
        [SerializeField] private bool _onLateUpdate = true;
        [SerializeField] private Vector3 _squareAspectOffset = new Vector3();
        [SerializeField] private Vector3 _addToPosition = new Vector3();
        [SerializeField] private Transform _target;
        [SerializeField] private Camera _gameCamera;
        private RectTransform _mainCavasRect;
        /// <summary>
        /// Set only when the target is found by name, so a target assigned in the inspector keeps
        /// the world-to-canvas path.
        /// </summary>
        private bool _followUIElement;
        private const string UI_LAYER_NAME = "UI";

        #region Override MonoBehaviour Methods

        private void OnDisable()
        {
            if (_removeTargetsOnDisable)
            {
                _target = null;
                _gameCamera = null;
            }
        }

        private void OnEnable()
        {
            UpdatePosition();
        }

        private void Start()
        {
            UpdatePosition();
        }


        private void FindTargets()
        {
            if (_target == null)
            {

                // While no target exists, this search repeats on every position update.
                GameObject findByName = GameObject.Find(_transformToFollowName);
                if (findByName != null)
                {
                    _target = findByName.transform;
                }
                if (_target != null)
                {
                    _followUIElement = _target.gameObject.layer == LayerMask.NameToLayer(UI_LAYER_NAME);
                }
            }

            if (_gameCamera == null)
            {
                _gameCamera = Camera.main;
            }

            if (_mainCavasRect == null)
            {
                _mainCavasRect = GameMaster.Switcher.MainCanvasRect;
            }
        }

        private void Update()
        {
            if (_onUpdate)
            {
                UpdatePosition();
            }
        }

        private void LateUpdate()
        {
            if (_onLateUpdate)
            {
                UpdatePosition();
            }
        }

        #endregion

        private void UpdatePosition()
        {
            // find targets if there are none found
            if (_gameCamera == null || _target == null || _mainCavasRect == null)
            {
                FindTargets();
            }

            // if after trying to find camera or target, there are none, return
            if (_gameCamera == null || _target == null || _mainCavasRect == null)
            {
                // If any of the three is still missing, the position is left unchanged.
                return;
            }

            Vector3 catchDistance;

            // if ui element follow it
            if (_followUIElement)
            {
                // When _followZTransform is false, the converted z is replaced by the target's own
                // z; when true, the converted z is kept.
                float zPosition = 0f;
                if (_followZTransform == false)
                {
                    zPosition = _target.position.z;
                }
                // UI-layer targets are converted from canvas to world space, and other targets
                // from world to canvas space.
                catchDistance = QLUIUtils.CanvasToWorld(_gameCamera, _target.position);
                if (_followZTransform == false)
                {
                    catchDistance = new Vector3(catchDistance.x, catchDistance.y, zPosition);
                }
            }
            else
            {
                catchDistance = QLUIUtils.WorldToCanvas(_gameCamera, _target.position);
            }

            // add additional position
            catchDistance += _addToPosition;

            transform.position = catchDistance;
        }

    }
}
