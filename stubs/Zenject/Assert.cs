// Stand-in for ModestTree.Assert, the checks Zenject runs on its own arguments.
namespace ModestTree
{
    public static class Assert
    {
        public static void That(bool condition, string message)
        {
            if (!condition)
            {
                throw new Zenject.ZenjectException("Assert hit! " + message);
            }
        }

        public static void IsNotNull(object value, string message)
        {
            That(value != null, message);
        }
    }
}
