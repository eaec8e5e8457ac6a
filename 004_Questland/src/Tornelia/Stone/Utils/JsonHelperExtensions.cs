namespace Tornelia.Stone.Utils
{
    /// <summary>
    /// JsonHelper's serialization called on the value itself, for logging server data.
    /// </summary>
    public static class JsonHelperExtensions
    {
        public static string Serialize(this object value, bool pretty = false)
        {
            return JsonHelper.Serialize(value, pretty);
        }
    }
}
