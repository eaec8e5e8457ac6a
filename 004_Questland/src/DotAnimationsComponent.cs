/*
 * On Awake, sends one inspector color to three dot animation components, which each tint their
 * particles with it.
 */
using UnityEngine;

public class DotAnimationsComponent : MonoBehaviour
{

    [SerializeField] DotAnimationComponent _mergeOne;
    [SerializeField] DotAnimationComponent _mergeTwo;
    [SerializeField] DotAnimationComponent _mergeFour;
    [SerializeField] Color _color;



    void Awake()
    {
        SetColors();
    }




    void SetColors()
    {
        // All three get the same color.
        _mergeOne.SetColor(GetColor());
        _mergeTwo.SetColor(GetColor());
        _mergeFour.SetColor(GetColor());
    }

    Color GetColor()
    {
        return _color;
    }
}
