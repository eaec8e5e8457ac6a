// Stand-in for the DragonBones runtime. The code imports the namespace but builds no armature
// through it (Spine draws the skeletons), so it holds only the factory class.
namespace DragonBones
{
    public class UnityFactory
    {
    }
}
