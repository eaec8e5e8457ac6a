using System.Collections.Generic;
using System.Text.Json;

namespace BattleSimulatorTests
{
    /// <summary>
    /// Reads a battle log written as JSON into the form BattleSimulator(Dictionary) takes:
    /// objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, numbers as their text.
    /// </summary>
    public static class BattleLogJson
    {
        public static Dictionary<string, object> Parse(string json)
        {
            using (var doc = JsonDocument.Parse(json))
                return (Dictionary<string, object>)ToObject(doc.RootElement);
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                default:
                    return e.GetRawText();
            }
        }
    }
}
