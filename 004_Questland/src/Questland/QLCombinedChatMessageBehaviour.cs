/*
 * Picks between two prebuilt message layouts, one for the local hero's messages and one for
 * everyone else's, and shows only the chosen one. A null message hides both and skips the base
 * setup. For other senders' messages the mention handler is removed before it is added, so a
 * recycled slot set up many times keeps a single subscription. A mention looks up the sender's
 * avatar and passes its name to OnMentionAction. Lookup failures are logged and dropped.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLCombinedChatMessageBehaviour : GenericChatSlotBehaviour
    {
        [SerializeField] private QLChatMessageBehaviour _myMessage;
        [SerializeField] private QLChatMessageBehaviour _otherMessage;

        protected override bool ShouldUpdateCanvasGroup()
        {
            return false;
        }

        public override void Setup(IChatMessage message, bool startup)
        {
            if (message == null)
            {
                _myMessage.gameObject.Deactivate();
                _otherMessage.gameObject.Deactivate();
                return;
            }

            if (message.SenderID == (long) GameMaster.Hero.ID)
            {
                _myMessage.Setup(message, startup);
                _myMessage.gameObject.Activate();
                _otherMessage.gameObject.Deactivate();
            }
            else
            {
                _otherMessage.Setup(message, startup);
                _otherMessage.gameObject.Activate();
                _otherMessage.MentionEvent -= OtherMessageOnMentionEvent;
                _otherMessage.MentionEvent += OtherMessageOnMentionEvent;
                _myMessage.gameObject.Deactivate();
            }

            base.Setup(message, startup);
        }

        private void OtherMessageOnMentionEvent(object sender, MentionEventArgs mentionEventArgs)
        {
            if (OnMentionAction == null) return;
            
            if (mentionEventArgs.Message == null)
            {
                GLog.Warning("Mention message is null");
                return;
            }
            
            var userID = mentionEventArgs.Message.SenderID;
            HeroAvatar heroAvatar = HeroAvatars.Get(userID);

            if (heroAvatar == null)
            {
                GLog.Info($"Could not get hero avatar for id: {userID}");
                return;
            }
            
            OnMentionAction(heroAvatar.Name);
        }
    }
}
