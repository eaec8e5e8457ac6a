// Stand-in for the Facebook SDK. The code imports its namespaces but calls none of it (no
// sign-in, sharing or JSON goes through it), so each namespace holds only its main class.
namespace Facebook.Unity
{
    public static class FB
    {
    }
}

namespace Facebook.Unity.Settings
{
    public class FacebookSettings
    {
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
    }
}
