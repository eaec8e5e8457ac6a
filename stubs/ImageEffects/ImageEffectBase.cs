// Stand-in for the Standard Assets' ImageEffectBase: a camera effect that draws through a
// material made from its shader. Nothing is drawn here; the material holds what is set on it.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ImageEffectBase : MonoBehaviour
{
    public Shader shader;

    Material _material;

    /// <summary>Made from the shader on first use.</summary>
    protected Material material
    {
        get
        {
            if (_material == null)
            {
                _material = new Material(shader);
                _material.hideFlags = HideFlags.HideAndDontSave;
            }

            return _material;
        }
    }
}
