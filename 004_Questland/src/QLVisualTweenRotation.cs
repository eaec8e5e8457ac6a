/*
 * Rotates the local transform by interpolating Euler angles component by component, then
 * converting them to a rotation.
 */
using UnityEngine;
using UnityEngine.UI;
public class QLVisualTweenRotation : QLVisualTweenBase
{
    public Vector3 StartValue;
    public Vector3 EndValue;

    Transform _component;
    Vector3 _tempVector;
    void Awake()
    {
        _component = GetComponent<Transform>();
    }
    protected override void OnUpdate(float t)
    {
        _tempVector = _component.localEulerAngles;
        // Because Euler values are lerped directly, a Z range of 0 to 360 makes a full spin rather
        // than the shortest path.
        _tempVector = Vector3.Lerp(StartValue, EndValue, t);
        _component.localRotation = Quaternion.Euler(_tempVector);
    }
}
