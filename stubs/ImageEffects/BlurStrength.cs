// Stand-in for the blur image effect UnityStandardAssets.ImageEffects.BlurStrength: it holds the
// strength set on it and blurs nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurStrength : MonoBehaviour
    {
        public float blurStrength;
    }
}
