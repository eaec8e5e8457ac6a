/*
 * On Awake, activates every listed object outside production builds and deactivates all of them in
 * production, based on GameplaySettings.IsProd().
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class NonProdEnablerBehaviour : MonoBehaviour
    {
        #region Private fields
        
        [SerializeField] private GameObject[] _objects;
        #endregion
        
        #region Methods

        private void Awake()
        {
            for (var i = 0; i < _objects.Length; i++)
            {
                _objects[i].ChangeActive(!GameplaySettings.IsProd());
            }
        }
        #endregion
    }
}
