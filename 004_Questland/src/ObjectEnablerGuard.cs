/*
 * Holds two inspector-set flags, exposed read-only: whether its object should be enabled, and
 * whether to disable it in the editor on play.
 */
using UnityEngine;


public class ObjectEnablerGuard : MonoBehaviour
{
    [SerializeField]
    bool _disableOnSceneInEditorOnPlay;

    [SerializeField]
    bool _shouldBeEnabled = true;

    public bool ShouldBeEnabled => _shouldBeEnabled;

    public bool DisableInEditor => _disableOnSceneInEditorOnPlay;
}
