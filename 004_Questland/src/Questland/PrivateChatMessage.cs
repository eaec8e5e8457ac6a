using DataEntity;

namespace Questland
{
	/// <summary>A message of a private conversation; TargetID is the other hero.</summary>
	public class PrivateChatMessage : ChatMessage
	{
		public PrivateChatMessage(InterEntity entity, int contactId)
			: base(entity, Chat.KIND_PRIVATE, contactId)
		{
		}

		public int ContactID => TargetID;

		public bool FromMe => SenderID == (int)GameMaster.Hero.ID;
	}
}
