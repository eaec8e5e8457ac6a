using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Picks the frame of a sprite-sheet animation for each renderer below it: each renderer's
    /// material gets its own channel index, so copies of one effect do not play in step.
    /// </summary>
    public class UVAnimationIndexSetter : MonoBehaviour
    {
        [SerializeField] private string _indexProperty = "_Index";
        [SerializeField] private int _firstIndex = 0;

        public void SetChannels()
        {
            var renderers = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                var material = renderers[i].material;
                if (material != null)
                    material.SetFloat(_indexProperty, _firstIndex + i);
            }
        }
    }
}
