/*
 * Registers itself with InputBlocker under its BlockGroup on Awake and unregisters that group when
 * destroyed.
 */
using UnityEngine;

namespace Questland
{
    public class UUIBlockerInfo : MonoBehaviour
    {
        [SerializeField]
        private BlockGroup _type;

        void Awake()
        {
            InputBlocker.RegisterInfo(_type, this);
        }

        private void OnDestroy()
        {
            InputBlocker.UnregisterInfo(_type);
        }
    }
}
