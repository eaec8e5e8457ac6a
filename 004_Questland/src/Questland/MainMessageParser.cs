/*
 * Turns a server mail dictionary into MessageData for the world mailbox. GetTargetObject finds the
 * existing message by its unsigned id, and ParseData copies the header fields, attachments and
 * flags. NotifyFinished raises the NewMail event when parsing ends. Attachment items are decoded
 * by a TemplateRewardParser that lives as long as this parser.
 */
using System.Collections.Generic;

namespace Questland
{
    public class MainMessageParser : Tornelia.Stone.Network.Parser<MailMessage, MessageData>
    {
        private const string TAG_ID = "id";
        private const string TAG_SENDER = "sender";
        private const string TAG_CONTENT = "contents";
        private const string TAG_DATE = "date";
        private const string TAG_ATTACHMENTS = "attachements";
        private const string TAG_ATTACHMENT_GOLD = "gold";
        private const string TAG_ATTACHMENT_PREMIUIM = "premium";
        private const string TAG_ATTACHMENT_ITEMS = "items";
        private const string TAG_ATTACHMENT_TAKEN = "attachement_taken";
        private const string TAG_SELF_DELETING_MESSAGE_AFTER_CLAIM = "self_delete";
        private const string TAG_READ = "read";
        private const string TAG_TITLE = "title";
        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        #region implemented abstract members of Parser

        public override void NotifyFinished()
        {
            // Listeners learn about new mail only after parsing has finished, not per message.
            GameMaster.Events.Rise(GameEventType.NewMail);
        }

        #endregion

        protected override Tornelia.Stone.Network.MultiDataContainer<MailMessage, MessageData> GetMultipleContainer()
        {
            return GameMaster.World.MailBox;
        }

        protected override MailMessage GetTargetObject(Dictionary<string, object> data)
        {
            // The lookup uses 0 when the id key is absent or can't be parsed.
            uint messageid = 0;
            TryParseType(TAG_ID, data, ref messageid);
            return GameMaster.World.MailBox.GetMessage(messageid);
        }

        protected override void ParseData(Dictionary<string, object> data, MessageData storage)
        {
            TryParseType(TAG_ID, data, ref storage.ID);
            TryParseType(TAG_SENDER, data, ref storage.Sender);
            TryParseType(TAG_CONTENT, data, ref storage.Content);
            TryParseType(TAG_DATE, data, ref storage.DateTimestamp);
            TryParseType(TAG_TITLE, data, ref storage.Title);
            TryParseType(TAG_SELF_DELETING_MESSAGE_AFTER_CLAIM, data, ref storage.IsDeletingAfterClaim);
            // A fresh AttachmentData replaces any earlier one. A message without an attachments
            // dictionary therefore ends up with default attachment values instead of keeping old
            // ones.
            storage.Attachment = new MessageData.AttachmentData();
            Dictionary<string, object> attachment = ConvertToDict(TAG_ATTACHMENTS, data);
            if (attachment != null)
            {
                TryParseType(TAG_ATTACHMENT_GOLD, attachment, ref storage.Attachment.Gold);
                TryParseType(TAG_ATTACHMENT_PREMIUIM, attachment, ref storage.Attachment.Premium);
                // The items list is emptied before the parsed entries are appended, so it holds
                // only this payload's items.
                storage.Attachment.Items.Clear();
                // The items list from the attachments dictionary is passed to ParseMultipleItems
                // with the flag set to true, and the results are appended in order.
                storage.Attachment.Items.AddRange(_templateRewardParser.ParseMultipleItems(ConvertToList(TAG_ATTACHMENT_ITEMS, attachment), true));
            }
            // The taken and read flags are top-level keys, not keys inside the attachments
            // dictionary.
            TryParseType(TAG_ATTACHMENT_TAKEN, data, ref storage.AttachmentTaken);
            TryParseType(TAG_READ, data, ref storage.Read);
        }
    }
}
