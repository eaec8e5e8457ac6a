/*
 * When the pooling flag is on and this object is destroyed, it finds IPoolObject components
 * beneath it and tells each one that its parent is about to be destroyed. The search fills a
 * reused list and stops going deeper on a branch at the first pooled component it meets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.PoolingSystem;

namespace Questland {
    public class PoolObjectsSaver : MonoBehaviour {
        /// <summary>
        /// Reused across calls and cleared before each search, so entries from an earlier run are
        /// never notified again.
        /// </summary>
        private readonly List<IPoolObject> components = new List<IPoolObject>();

        private void OnDestroy() {
            if (!GameMaster.Flags.IsUsingPoolingSystem) {
                return;
            }

            components.Clear();

            GetAllIIpoolObjects(transform, components);
            
            if (components == null) {
                GLog.Info("POOL OBJECTS SAVER: Didn't find any pool object to notify about pending destroy action.");
                return;
            }

            for (int i = 0, count = this.components.Count; i < count; i++) {
                this.components[i].OnParentIsAboutToDestroy();
            }
        }

        /// <summary>
        /// Walks the children of t depth-first, but not t itself. A child holding an IPoolObject is
        /// added and its own subtree is skipped, so a pooled object nested inside another pooled
        /// object is not collected. Children without one are searched recursively. Example: A -&gt;
        /// B(pooled) -&gt; C(pooled) yields only B.
        /// </summary>
        private void GetAllIIpoolObjects(Transform t, List<IPoolObject> list) {
            if (t == null) {
                return;
            }
            
            foreach (Transform child in t) {
                var poolObject = child.GetComponent(typeof(IPoolObject)) as IPoolObject;
                if (poolObject != null) {
                    list.Add(poolObject);
                } else {
                    GetAllIIpoolObjects(child, list);
                }
            }
        }
    }
}
