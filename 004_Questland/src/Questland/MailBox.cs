/*
 * Keeps the hero's mail messages, treating entries with the same ID as one message, and applies
 * bulk actions to them: claiming all unclaimed rewards as one combined reward, deleting messages
 * that are read without reward or whose reward was taken, and removing by id. Each change ends
 * with CalculateUnreadMessages, which writes the unread count to the hero's data and raises the
 * badge refresh event.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
	public class MailBox : MultiDataContainer<MailMessage, MessageData>
	{
		protected override bool AreSame(MessageData a, MessageData b)
		{
			return a.ID == b.ID;
		}

		protected override MailMessage Create(MessageData data)
		{
			return DataObject<MessageData>.Create<MailMessage>(data);
		}

		public List<MailMessage> GetAllMessages()
		{
			List<MailMessage> messages = new List<MailMessage>();

			foreach (var mail in Objects.Each())
			{
				// Messages without data are logged and left out of the returned list, but stay in
				// the container.
				if (mail.Data == null)
				{
					Log.Message(MessageType.Warning, "message for player: ", GameMaster.Hero.ID, "# ", GameMaster.Hero.Stats.Name, " don't have DATA. ");
				}
				else
				{
					messages.Add(mail);
				}
			}

			return messages;
		}

		public MailMessage GetMessage(uint id)
		{
			for (int i = 0; i < Objects.Count; i++)
			{
				if (Objects[i].ID == id)
				{
					return Objects[i];
				}
			}

			return null;
		}

		public void DeleteAll()
		{
			List<MailMessage> messagesToDelete = new List<MailMessage>();

			// Messages are collected first and removed afterwards, so the container is not changed
			// while it is indexed.
			for (int i = Objects.Count - 1; i >= 0; i--)
			{
				var message = Objects[i];
				if (IsAbleToBeDeleted(message))
				{
					messagesToDelete.Add(message);
				}
			}

			foreach (MailMessage m in messagesToDelete.Each())
			{
				// Remove from message collection after we claimed reward and read it
				// Will not remove messages with reward an unclaimed.
				GameMaster.World.MailBox.RemoveObject(m);
			}

			CalculateUnreadMessages();
		}

		public void ClaimAll()
		{
			Reward allClaimedRewards = DataObject<RewardData>.Create<Reward>(new RewardData());

			for (int i = 0, len = Objects.Count; i < len; i++)
			{
				MailMessage m = Objects[i];
				// Already taken or empty messages add nothing to the combined reward.
				if (m.AttachmentTaken || !m.HasReward())
				{
					continue;
				}

				// Add to claim all reward object:
				allClaimedRewards.Add(m.CurrentReward());

				// Mark message as taken and read ... 
				//(Taking the attachment should mark the message as read as 
				//server will not mark it since it does not accept `OpenMessage` command for taken attachments)
				m.Data.AttachmentTaken = true;
				m.Data.Read = true;
			}

			// The combined reward is claimed and shown once after the loop, even when no message
			// added to it.
			allClaimedRewards.Claim();
			allClaimedRewards.Show();

			CalculateUnreadMessages();
		}

		public void RemoveById(uint id)
		{
			for (int i = 0, len = Objects.Count; i < len; i++)
			{
				if (Objects[i].ID == id)
				{
					// Returns right after removing, since len was read before the removal and
					// would run past the shrunk list.
					RemoveObject(Objects[i]);
					CalculateUnreadMessages();
					return;
				}
			}
		}

		public void CalculateUnreadMessages()
		{
			int unreadMessages = 0;
			for (int i = 0, len = Objects.Count; i < len; i++)
			{
				MailMessage m = Objects[i];
				// Null entries are skipped rather than counted.
				if (m != null && !m.Read)
				{
					unreadMessages++;
				}
			}

			GameMaster.Hero.Data.UnreadMessages = unreadMessages;
			GameMaster.Events.Rise(GameEventType.RefreshUnreadMailsBadge);
		}

		public bool IsAnyMailToClaim()
		{
			for (int i = 0, len = Objects.Count; i < len; i++)
			{
				MailMessage m = Objects[i];
				if (!m.AttachmentTaken && m.HasReward())
				{
					return true;
				}
			}

			return false;
		}

		public bool IsAnyMessageAbleToDelete()
		{
			for (int i = 0, len = Objects.Count; i < len; i++)
			{
				MailMessage m = Objects[i];
				if (IsAbleToBeDeleted(m))
				{
					return true;
				}
			}

			return false;
		}

		private bool IsAbleToBeDeleted(MailMessage message)
		{
			// AttachmentTaken is already false whenever HasReward is false, so the second test
			// reduces to the taken flag.
			return (message.Read && !message.HasReward())
			       || (message.AttachmentTaken && message.HasReward());
		}
	}
}
