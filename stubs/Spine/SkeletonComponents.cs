// Stand-in for the Spine runtime's engine components (SkeletonDataAsset, SkeletonRenderer,
// SkeletonAnimation, BoneFollower, the [SpineAnimation] inspector attribute). Without skeleton data,
// which only art assets supply, a renderer stays invalid: skeleton and state are null, as in the
// runtime. With it, SkeletonAnimation plays its animation on its state each frame.
using UnityEngine;

/// <summary>The art's skeleton data.</summary>
public class SkeletonDataAsset : ScriptableObject
{
    public Spine.SkeletonData Data;

    public Spine.SkeletonData GetSkeletonData(bool quiet)
    {
        return Data;
    }
}

public class SkeletonRenderer : MonoBehaviour
{
    public SkeletonDataAsset skeletonDataAsset;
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

    /// <summary>As in the runtime, the skeleton is built when the component wakes.</summary>
    protected void Awake()
    {
        Reset();
    }

    /// <summary>
    /// Rebuilds the skeleton from its skeleton data; without data, as in the runtime, the renderer
    /// is left invalid.
    /// </summary>
    public virtual void Reset()
    {
        Spine.SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : null;
        skeleton = data == null ? null : new Spine.Skeleton { Data = data };
    }
}

public class SkeletonAnimation : SkeletonRenderer
{
    public Spine.AnimationState state;
    public float timeScale = 1f;

    /// <summary>The animation played on track 0.</summary>
    public string AnimationName;

    /// <summary>A new state playing AnimationName, once the skeleton is rebuilt.</summary>
    public override void Reset()
    {
        base.Reset();
        state = null;
        if (!valid) return;
        state = new Spine.AnimationState();
        if (!string.IsNullOrEmpty(AnimationName)) state.SetAnimation(0, skeleton.Data.FindAnimation(AnimationName), false);
    }

    protected void Update()
    {
        if (state != null) state.Update(Time.deltaTime * timeScale);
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
