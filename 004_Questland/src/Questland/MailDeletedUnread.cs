/*
 * Keeps a stored count of mail messages that were deleted while still unread, and shows a
 * one-button information alert with that count when a game flag allows it. Reading Count uses up
 * the stored value: a positive value is removed from storage after it is read, so each count leads
 * to at most one alert.
 */
using DataEntity;
using Zenject;

namespace Questland
{
    public class MailDeletedUnread
    {
        [Inject]
        public MailDeletedUnread(IDataRoot root)
        {
            // The entity sits in a static field, so every instance reads and clears the same
            // "data" entry, and each new instance replaces the shared reference.
            _deletedUnreadEntity = new InterEntity(false, "data", DELETED_UNREAD);
        }
        
        public int Count
        {
            get
            {
                // A zero or negative value is returned but left in storage; only a positive value
                // is removed after reading.
                var value = _deletedUnreadEntity.Value<int>();
                if (value > 0)
                {
                    _deletedUnreadEntity.Remove();
                }
                return value;
            }
        }

        public void TryShowDeletedMessagesAlert()
        {
            // The flag is checked before Count is read, so while the popup is switched off the
            // stored counter stays in place for a later call.
            if (!GameMaster.Flags.ShowMessagesDeletedPopup)
            {
                return;
            }
            
            // This read removes the stored value when it is positive, so calling this method again
            // does not show the same number.
            var deletedUnreadCounter = Count; 
            if (deletedUnreadCounter == 0)
            {
                return;
            }
            
            var info = new AlertInfo
            {
                Title = Lexicon.GetByTextTag("T_INFORMATION"),
                Message = Lexicon.GetByTextTag("T_DELETED_OLD_MESSAGES", deletedUnreadCounter),
                Buttons = new[] {Lexicon.GetByTextTag("B_OK")},
                QLButtonColors = new[] {QLButtonColor.Blue}
            };
            GameMaster.Alerts.AddAlert(info);
        }

        private const string DELETED_UNREAD = "deleted_unread";
        private static InterEntity _deletedUnreadEntity;
    }
}
