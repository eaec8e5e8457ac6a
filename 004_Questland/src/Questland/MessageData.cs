using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of MailMessage, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class MessageData
	{
		[Serializable]
		public class AttachmentData
		{
			public int Gold;
			public List<ItemData> Items = new List<ItemData>();
			public int Premium;
		}


		public AttachmentData Attachment = new AttachmentData();
		public bool AttachmentTaken;
		public string Content;
		public int DateTimestamp;
		public int Gold;
		public uint ID;
		public bool IsDeletingAfterClaim;
		public int Items;
		public int Premium;
		public bool Read;
		public string Sender;
		public string Title;
	}
}
