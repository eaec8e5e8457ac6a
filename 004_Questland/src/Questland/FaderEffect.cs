/*
 * Image effect that passes Offset, limited to 0–1 in the inspector, to the material's _Offset
 * property and blits each rendered frame through that material.
 */
using System;
using UnityEngine;

namespace Questland
{
    [ExecuteInEditMode]
    [AddComponentMenu("Questland/Color Adjustments/Fader")]
    public class FaderEffect : ImageEffectBase
    {
        [SerializeField]
        [Range(0.0f, 1.0f)]
        public float Offset;

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            material.SetFloat("_Offset", Offset);
            Graphics.Blit(source, destination, material);
        }
    }
}
