/*
 * Recursively turns BoxCollider components off or on across a transform and all its descendants.
 * The disable pass returns only the colliders it actually switched off, while the enable pass
 * turns on every BoxCollider it finds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public static class GUIHelper
    {
        public static List<BoxCollider> DisableBoxColliders(Transform target) {

            var colliders = new List<BoxCollider>();

            var boxCol = target.GetComponent<BoxCollider>();

            // Colliders that were already off are left out of the list, so a caller restoring from
            // it won't wake them.
            if (boxCol != null && boxCol.enabled)
            {
                boxCol.enabled = false;
                colliders.Add(boxCol);
            }

            foreach (Transform i in target) {
                colliders.AddRange(DisableBoxColliders(i));
            }

            return colliders;
        }


        public static void EnableBoxColliders(Transform target)
        {

            var boxCol = target.GetComponent<BoxCollider>();

            if (boxCol != null){
                boxCol.enabled = true;
            }

            foreach (Transform i in target)
            {
                EnableBoxColliders(i);
            }
        }
    }
}
