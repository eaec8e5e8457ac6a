/*
 * Builds a POST request for the "user/checkname/" endpoint whose form carries one field holding
 * the given name.
 */
using Tornelia.Stone.Network;

public class UserCheckNameRequest : HTTPRequest {
    private const string TAG_NAME = "name";

    private readonly string _name;

    public UserCheckNameRequest(string name) {
        // A null name is stored as empty, so AddField never receives null.
        _name = string.IsNullOrEmpty(name) ? string.Empty : name;
    }

    public override string URL() {
        return "user/checkname/";
    }

    public override StoneWWWForm POSTParams() {
        var form = new StoneWWWForm();

        form.AddField(TAG_NAME, _name);

        return form;
    }
}
