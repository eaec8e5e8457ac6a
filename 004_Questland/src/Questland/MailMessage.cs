/*
 * Wraps one mail message's data with read-only accessors and derives from its attachment whether
 * it carries a reward and what that reward is.
 */
using Tornelia.Stone.Network;
using System;
using System.Collections.Generic;

namespace Questland
{
	public class MailMessage : DataObject<MessageData>
	{
		public uint ID
		{
			get { return Data.ID; }
		}

		public string Sender
		{
			get { return Data.Sender; }
		}

		public string Content
		{
			get { return Data.Content; }
		}

		public string Title
		{
			get { return Data.Title; }
		}

		public DateTime SentDate
		{
			get { return Timer.UnixTimeStampToDateTime(Data.DateTimestamp); }
		}

		public Attachment MessageAttachment
		{
			// Builds a new Attachment on every read, so its GearItems cache lasts only as long as
			// that instance.
			get { return DataObject<MessageData.AttachmentData>.Create<Attachment>(Data.Attachment); }
		}

		public bool AttachmentTaken
		{
			// False for a message without reward even if the data flag is set.
			get { return HasReward() && Data.AttachmentTaken; }
		}

		public bool Read
		{
			get { return Data.Read; }
		}

		public bool IsDeletingAfterClaim
		{
			get
			{
				return Data.IsDeletingAfterClaim;
			}
		}

		public Reward CurrentReward()
		{
			// Returns null once taken; otherwise copies gold, premium and every attached item into
			// a new reward.
			if (AttachmentTaken)
			{
				return null;
			}

			var reward = new RewardData
			{
				Gold = Data.Attachment.Gold,
				Premium = Data.Attachment.Premium,
			};

			for (int i = 0; i < Data.Attachment.Items.Count; i++)
			{
				reward.CustomItems.Add(Data.Attachment.Items[i]);
			}

			return DataObject<RewardData>.Create<Reward>(reward);
		}

		public bool HasReward()
		{
			// && binds tighter than ||, so this is gold > 0, or premium > 0, or a non-null,
			// non-empty gear list.
			return MessageAttachment != null && (MessageAttachment.Gold > 0 || MessageAttachment.Premium > 0 || MessageAttachment.GearItems != null && MessageAttachment.GearItems.Count > 0);
		}

		public class Attachment : DataObject<MessageData.AttachmentData>
		{
			private List<GearItem> _cachedGearItems;

			public int Gold
			{
				get { return Data.Gold; }
			}

			public int Premium
			{
				get { return Data.Premium; }
			}

			public List<GearItem> GearItems
			{
				get
				{
					// Null when the data or its item list is missing; otherwise the items are
					// wrapped once per Attachment instance.
					if(Data == null || Data.Items == null)
					{
						return null;
					}
					if (_cachedGearItems == null)
					{
						_cachedGearItems = new List<GearItem>();
						foreach (ItemData itemData in Data.Items)
						{
							_cachedGearItems.Add(DataObject<ItemData>.Create<GearItem>(itemData));
						}
					}
					return _cachedGearItems;
				}
			}
		}
	}
}
