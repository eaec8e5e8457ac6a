/// <summary>
/// Returns the constant bundle version string from GetBundleIdentifier.
/// </summary>
public static class Version
{
    private const string BUNDLE_VERSION = "1.10.12.19";

    public static string GetBundleIdentifier()

    {
        return BUNDLE_VERSION;
    }
}
