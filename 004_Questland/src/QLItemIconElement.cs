using UnityEngine;

/// <summary>
/// Empty base class shared by the icon sub-element types.
/// </summary>
public class QLItemIconElement : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update() {
        
    }
}
