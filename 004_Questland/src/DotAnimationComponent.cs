/*
 * Stores one color and applies it as the start color of every assigned particle system; it can
 * also deactivate its own game object.
 */
using UnityEngine;
using Tornelia.Stone.Extensions;

public class DotAnimationComponent : MonoBehaviour
{
    [SerializeField] ParticleSystem[] _particles;

    Color _color;


    public void SetColor(Color color)
    {
        _color = color;
        SetColor();
    }

    public void Deactivate()
    {
        gameObject.Deactivate();
    }



    void SetColor()
    {
        if (_particles == null) return;

        for (int i = 0; i < _particles.Length; i++)
        {
            // The main module is a value-type handle, but setting startColor on the copy still
            // changes the particle system.
            var main = _particles[i].main;
            main.startColor = _color;
        }
    }
}
