namespace Tornelia.Stone.Network
{
    /// <summary>
    /// Called by NetworkManager when a request finishes without success, with the request's error
    /// type and the server's error message.
    /// </summary>
    public delegate void OnRequestFail(HTTPRequest.ErrorType errorType, string errorMessage);
}
