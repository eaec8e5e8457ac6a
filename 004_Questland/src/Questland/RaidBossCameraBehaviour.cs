/*
 * Awake places a copy of the boss template as a child at _bossPosition with unit scale; nothing is
 * created when no template is set.
 */
using UnityEngine;

namespace Questland
{
    public class RaidBossCameraBehaviour : MonoBehaviour
    {
        [SerializeField]
        private GameObject _bossTemplate;

        [SerializeField]
        private Vector3 _bossPosition;

        private void Awake()
        {
            if(_bossTemplate != null)
            {
                GameObject go = Object.Instantiate(_bossTemplate);
                go.transform.parent = gameObject.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = _bossPosition;
            }

        }
    }
}
