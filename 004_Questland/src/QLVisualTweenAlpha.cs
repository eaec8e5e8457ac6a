/*
 * Fades the alpha of the Image on the same object between StartValue and EndValue by the t passed
 * to OnUpdate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class QLVisualTweenAlpha : QLVisualTweenBase
{
    [Range(0, 1f)]
    public float StartValue;
    [Range(0, 1f)]
    public float EndValue;

    Image _component;
    Color _tempColor;
    void Awake()
    {
        _component = GetComponent<Image>();
    }
    protected override void OnUpdate(float t)
    {
        // Reads the current colour first so that only alpha changes and the red, green and blue
        // channels stay as they are; for example, a start of 0, an end of 1 and a t of 0.5 give an
        // alpha of 0.5.
        _tempColor = _component.color;
        _tempColor.a = Mathf.Lerp(StartValue, EndValue, t);
        _component.color = _tempColor;
    }
}
