// Stand-in for the DOTween tweening library. The code imports its namespaces but starts no
// tween through it (the framework's own tweens do the animation), so each holds only its main
// class.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
    }
}
