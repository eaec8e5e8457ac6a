/*
 * Every frame, activates each target whose position is in screen range and deactivates the rest.
 * Inactive targets are still checked, so they come back once they are in range again.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland {
public class QLTransformClip : MonoBehaviour {
    [SerializeField] private Transform[] _targets;

    protected void Update() {
        if ( _targets == null ) {
            return;
        }

        for ( int i = 0 , iMax = _targets.Length; i < iMax; i++ ) {
            var inRange = QLUIUtils.IsInScreenRange( _targets[ i ].position );
            _targets[ i ].gameObject.ChangeActive( inRange );
        }
    }
}
}
