using UnityEngine;

namespace Tornelia.Stone
{
    /// <summary>
    /// This class assumes, that the caller can provide material property block and control the renderer used.
    /// This allows to smoothly update the material properties such as colors, textures without material instance (creation)
    /// and while player can see the texture.
    /// </summary>
    public class TweenMaterialPropertyBlock : TweenBase
    {
        /// <summary>
        /// Animates one property of a MaterialPropertyBlock and applies it to the renderer each
        /// update.
        /// </summary>
        private readonly Renderer _renderer;
        private readonly string _variableName;

        private readonly Color _startColor;
        private readonly Color _endColor;
        
        private readonly bool _animateColor;
        private readonly bool _animateFloat;

        public TweenMaterialPropertyBlock(MaterialPropertyBlock block, Renderer rednerer, string variableName, Color startColor, Color endColor) : base(block)
        {
            _renderer = rednerer;
            _variableName = variableName;
            _startColor = startColor;
            _endColor = endColor;
            
            _animateColor = true;
            
            // In colour mode, StartValue 0 and EndValue 1 make the value a lerp factor.
            StartValue = 0.0f;
            EndValue = 1.0f; //used in Update
        }
        
        /// <summary>
        /// In float mode the value is written directly.
        /// </summary>
        public TweenMaterialPropertyBlock(MaterialPropertyBlock block, Renderer rednerer, string variableName, float startValue, float endValue) : base(block, startValue, endValue)
        {
            _renderer = rednerer;
            _variableName = variableName;
            _animateFloat = true;
        }

        protected override void SetValue(float value)
        {
            // Skips silently when the renderer is null; it does not stop the tween.
            if (!(Target is MaterialPropertyBlock block) || _renderer == null)
                return;
            
            if (_animateColor)
                block.SetColor(_variableName, Color.Lerp(_startColor, _endColor, value));
            
            if (_animateFloat)
                block.SetFloat(_variableName, value);
            
            // The block must be reapplied each time for the change to show.
            _renderer.SetPropertyBlock(block);
        }
    }
}
