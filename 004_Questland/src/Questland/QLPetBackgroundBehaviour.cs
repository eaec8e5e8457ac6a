/*
 * Holds the RawImage that shows a pet's render texture, set by the pet popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLPetBackgroundBehaviour : MonoBehaviour
    {
        [SerializeField]
        private RawImage _petImage;

        public void SetRenderTexture(RenderTexture petTexture)
        {
            this._petImage.texture = petTexture;
        }
    }
}
