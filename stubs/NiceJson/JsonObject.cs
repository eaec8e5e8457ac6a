// Stand-in for NiceJson.JsonObject, a parsed JSON object. The code only passes it through a
// plugin interface and reads nothing from it.
namespace NiceJson
{
    public class JsonObject
    {
    }
}
