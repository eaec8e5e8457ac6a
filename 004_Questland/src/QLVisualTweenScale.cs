/*
 * Scales the object's transform from StartValue to EndValue according to the progress t given to
 * OnUpdate, snapping back to StartValue whenever it is enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class QLVisualTweenScale : QLVisualTweenBase
{
    public Vector3 StartValue;
    public Vector3 EndValue;

    private Transform _component;
    private Vector3 _tempVector;

    private void Awake()
    {
        _component = GetComponent<Transform>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        _component.localScale = StartValue;
    }

    protected override void OnUpdate(float t)
    {
        _tempVector = _component.localScale;

        // Lerp clamps t to 0..1, so t = 0.5 gives the midpoint scale.
        _tempVector = Vector3.Lerp(StartValue, EndValue, t);

        _component.localScale = _tempVector;
    }
}
