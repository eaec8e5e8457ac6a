/*
 * Read-only chat message data plus a Like action that reports its network result through a
 * DataRoot.NetworkActionDelegate.
 */
namespace Questland
{
    public interface IChatMessage
    {
        int ID { get; }
        string Message { get; }
        int SenderID { get; }
        string Timestamp { get; }
        int LikesCount { get; }

        void Like(DataRoot.NetworkActionDelegate actionDelegate);
        bool LikedByMe { get; }
    }
}
