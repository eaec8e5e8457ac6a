/*
 * Moves a given transform under a parent transform assigned in the inspector.
 */
using UnityEngine;

public class QLGuildTentContent : MonoBehaviour
{
    [SerializeField]
    private Transform _heroparent;

    public QLGuildTentContent() {
    }

    public void Set(Transform heroHolder) {
        // The one-argument SetParent keeps the holder's world position.
        heroHolder.SetParent(_heroparent);
    }
}
