/*
 * Each LateUpdate, after the Animator has moved this proxy, copies its anchored position onto
 * MovableObject when one is assigned, so that dot follows the animation.
 */
using UnityEngine;

namespace Questland
{
    [RequireComponent(typeof(RectTransform))]
    public class DotInitialAnimBehaviour : MonoBehaviour
    {
        public RectTransform MovableObject;

        private RectTransform _rect;

        private void Awake()
        {
            _rect = GetComponent<RectTransform>();
        }

        public void LateUpdate()
        {
            if (MovableObject != null && _rect != null)
            {
                MovableObject.anchoredPosition = _rect.anchoredPosition;
            }
        }
    }
}
