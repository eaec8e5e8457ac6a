/*
 * Defines a named plugin that receives data or error payloads as JSON objects.
 */
using NiceJson;

namespace Renrivex.Plugins
{
    public interface IPlugin
    {
        string Name { get; }

        void OnData(JsonObject data);

        void OnError(JsonObject data);
    }
}
