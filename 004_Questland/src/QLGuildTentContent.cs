using UnityEngine;

public class QLGuildTentContent : MonoBehaviour
{
    [SerializeField]
    private Transform _heroparent;

    public QLGuildTentContent() {
    }

    public void Set(Transform obj) {
        // SetParent keeps the hero's world position, so its local offsets change.
        obj.SetParent(_heroparent);
    }
}
