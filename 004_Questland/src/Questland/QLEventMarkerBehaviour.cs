/*
 * Marks a sub-event spot identified by Type and Key, exposes a serialized RectTransform and
 * switches a list of loading objects on or off together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    using Tornelia.Stone.Extensions;

    public class QLEventMarkerBehaviour : MonoBehaviour
    {
        [SerializeField] 
        private RectTransform _myCachedTransform;

        [SerializeField]
        private List<GameObject> _loadingObjects;

        public SubeventType Type;
        public int Key;

        public void DisableLoading()
        {
            foreach(GameObject loadingObject in _loadingObjects.Each())
            {
                loadingObject.Deactivate();
            }
        }

        public void EnableLoading()
        {
            foreach (GameObject loadingObject in _loadingObjects.Each())
            {
                loadingObject.Activate();
            }
        }

        public RectTransform GetTransform()
        {
            return _myCachedTransform;
        }
    }
}
