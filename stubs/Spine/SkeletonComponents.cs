// Stand-in for the Spine runtime's engine components (SkeletonRenderer, SkeletonAnimation,
// BoneFollower, the [SpineAnimation] inspector attribute). Without skeleton data, which only art
// assets supply, a renderer stays invalid: skeleton and state are null, as in the runtime.
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
    public Spine.Skeleton skeleton;
    public string[] submeshSeparators = new string[0];

    /// <summary>True once a skeleton has been built from skeleton data.</summary>
    public bool valid
    {
        get { return skeleton != null; }
    }

    public Spine.Skeleton Skeleton
    {
        get { return skeleton; }
    }

    /// <summary>
    /// Rebuilds the skeleton from its skeleton data. No skeleton data loads here, so, as the
    /// runtime does without data, the renderer is left invalid.
    /// </summary>
    public virtual void Reset()
    {
        skeleton = null;
    }
}

public class SkeletonAnimation : SkeletonRenderer
{
    public Spine.AnimationState state;
    public float timeScale = 1f;

    /// <summary>The animation played on track 0.</summary>
    public string AnimationName;

    public override void Reset()
    {
        base.Reset();
        state = null;
    }
}

public class BoneFollower : MonoBehaviour
{
    public SkeletonRenderer SkeletonRenderer;
    public string boneName;
}

/// <summary>Marks a string field as the name of an animation of the skeleton beside it.</summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class SpineAnimation : PropertyAttribute
{
}
