// Stand-in for SRDebugger's entry point SRDebug: the debug panel is not built here (nothing is
// drawn), so starting it does nothing.
public static class SRDebug
{
    public static void Init()
    {
    }
}
