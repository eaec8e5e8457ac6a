/*
 * Before the generic popup shows, this hands its parameter to the details panel's SetupAll so the
 * panel's contents are filled first.
 */
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
    public class QLItemDetailsSmallPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField]
        private QLItemDetailsSmallBehaviour _behaviour;

        public override TweenBase Show(object parameter)
        {
            _behaviour.SetupAll(parameter);
            return base.Show(parameter);
        }
    }
}
