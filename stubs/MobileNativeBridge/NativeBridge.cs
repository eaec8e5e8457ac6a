// Stand-in for the native mobile bridge plugin. The code imports its namespace but calls no
// native function, so it holds only its main class.
namespace MobileNativeBridge
{
    public static class NativeBridge
    {
    }
}
