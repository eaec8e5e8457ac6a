/*
 * Blends the whole colour of the graphic on the same object from StartValue to EndValue, replacing
 * its RGB and alpha each update.
 */
using UnityEngine;
using UnityEngine.UI;
public class QLVisualTweenColor : QLVisualTweenBase
{
    public Color StartValue;
    public Color EndValue;

    Graphic _component;
    Color _tempColor;
    void Awake()
    {
        // Looks for an Image first and falls back to a RawImage, so either kind of graphic can be
        // tinted.
        _component = GetComponent<Image>();
        if (_component == null)
        {
            _component = GetComponent<RawImage>();
        }
    }
    protected override void OnUpdate(float t)
    {
        // If neither graphic was found, the tween stops instead of updating.
        if (_component == null)
        {
            Stop();
            return;
        }
        _tempColor = Color.Lerp(StartValue, EndValue, t);
        _component.color = _tempColor;
    }
}
