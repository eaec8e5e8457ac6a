/*
 * Builds a request that reports a named event and an integer parameter to console/logevent/,
 * sending both as form fields.
 */
using Tornelia.Stone.Network;

namespace Questland
{

public class ConsoleLogEventRequest : HTTPRequest
{
    private readonly int _argument;
    private readonly string _event;

    /// <summary>
    /// parameter defaults to 0, so a call with only a name still sends a param field of 0.
    /// </summary>
    public ConsoleLogEventRequest(string eventName, int parameter = 0)
    {
        _event = eventName;
        _argument = parameter;
    }

    public override string URL()
    {
        return "console/logevent/";
    }

    public override StoneWWWForm POSTParams()
    {
        StoneWWWForm stoneWwwForm = new StoneWWWForm();
        stoneWwwForm.AddField("kind", _event, false);
        stoneWwwForm.AddField("param", _argument, false);
        return stoneWwwForm;
    }
}
}
