using System.Globalization;
using DataEntity;

namespace Questland
{
	/// <summary>
	/// One chat message from the synced chat data (/data/chat/KIND/ID, or
	/// /data/chat/private/CONTACT/ID): its text, sender, time ("uts", seconds as text) and likes.
	/// </summary>
	public class ChatMessage : InfoEntityData, IChatMessage
	{
		/// <summary>"global", "guild", "guild_info" or "private".</summary>
		public readonly string Kind;

		/// <summary>What the message was sent to: the guild, the private contact, 0 for global.</summary>
		public readonly int TargetID;

		public ChatMessage(InterEntity entity, string kind, int targetId)
			: base(entity)
		{
			Kind = kind;
			TargetID = targetId;
		}

		public int ID => InterEntity.Value<int>(Entity, false, "id");

		public string Message => InterEntity.Value<string>(Entity, false, "msg");

		public int SenderID => InterEntity.Value<int>(Entity, false, "hero_id");

		public string Timestamp => InterEntity.Value<string>(Entity, false, "uts");

		/// <summary>The timestamp as a number; 0 when it cannot be read.</summary>
		public double TimestampNumber
		{
			get
			{
				double value;
				return double.TryParse(Timestamp, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0d;
			}
		}

		public int LikesCount => InterEntity.Value<int>(Entity, false, "likes");

		public bool LikedByMe => InterEntity.Value<bool>(Entity, false, "liked");

		/// <summary>A like given again takes it back (vote -1).</summary>
		public void Like(DataRoot.NetworkActionDelegate actionDelegate)
		{
			int vote = LikedByMe ? -1 : 1;
			GameMaster.Network.SendRequest(new ChatLikeRequest(TargetID, Kind, ID, Timestamp, vote),
				request => DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, Chat.CHAT_LIKE_STATUS));
		}
	}
}
