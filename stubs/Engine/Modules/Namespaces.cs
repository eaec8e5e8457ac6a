// Stands in for engine modules the code only names in its `using` lines (UnityEngine.Advertisements,
// UnityEngine.Animations, UnityEngine.Assertions, UnityEngine.Rendering): nothing of them is called,
// so each holds only an internal marker that makes the namespace exist. No ad is ever shown.
namespace UnityEngine.Advertisements
{
    internal static class Module { }
}

namespace UnityEngine.Animations
{
    internal static class Module { }
}

namespace UnityEngine.Assertions
{
    internal static class Module { }
}

namespace UnityEngine.Rendering
{
    internal static class Module { }
}
