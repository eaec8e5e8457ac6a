/*
 * On Start, the first child SpriteRenderer's material instance is given to every other child
 * SpriteRenderer. Sharing one material lets StaticBatchingUtility.Combine batch the whole
 * hierarchy into fewer draws.
 */
using UnityEngine;

namespace Questland
{
    public class SpriteRenderersBatcher : MonoBehaviour
    {
        private void Start()
        {
            Material material = null;
            foreach (var renderer in gameObject.GetComponentsInChildren<SpriteRenderer>())
            {
                if (material == null)
                {
                    material = renderer.material;
                    continue;
                }
                renderer.sharedMaterial = material;
                renderer.material = material;
            }
            StaticBatchingUtility.Combine(gameObject);
        }
    }
}
