/*
 * Builds a request asking the server to delete the chat contact with the given ID, posted as the
 * contact_id form field.
 */
using Tornelia.Stone.Network;

namespace Questland
{

public class DeletePrivateConversation : HTTPRequest
{
    protected const string TAG_CONTACT_ID = "contact_id";
    private readonly int _contactID;

    public DeletePrivateConversation(int contactID)
    {
        WaitForServerResponse = true;
        _contactID = contactID;
    }

    public override string URL()
    {
        return "chat/delcontact/";
    }

    public override StoneWWWForm POSTParams()
    {
        StoneWWWForm stoneWwwForm = new StoneWWWForm();
        // The integer ID is sent as its decimal string, so 42 becomes "42".
        stoneWwwForm.AddField(TAG_CONTACT_ID, _contactID.ToString(), false);
        return stoneWwwForm;
    }
}
}
