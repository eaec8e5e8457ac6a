/*
 * Wraps the shareable_item data entry and posts that item to the player's guild chat. The entity
 * field is static, so every instance reads the same entry, and each construction replaces it.
 * Share checks in order that Guilds resolves, that the player has a guild and that the item's
 * template matches. It shows an alert for the last two failures, and every failure reports false.
 * After the server responds it shows success, removes the entry and reports true.
 */
using System;
using DataEntity;
using Zenject;

namespace Questland
{
    public class ShareableItem
    {
        private static InterEntity _shareableItem;

        [Inject]
        public ShareableItem(IDataRoot root)
        {
            _shareableItem = new InterEntity(false, "data", "shareable_item");
        }

        public uint TemplateID
        {
            get { return _shareableItem.Value<uint>(false, 0); }
        }

        public int Amount
        {
            get { return _shareableItem.Value<int>(false, 1); }
        }

        public string Source
        {
            get { return _shareableItem.Value<string>(false, 2); }
        }

        /// <summary>
        /// Compares only the template id; a null item is never shareable.
        /// </summary>
        public bool IsShareable(GearItem item)
        {
            return item != null && item.TemplateID == TemplateID;
        }

        public void Clear()
        {
            if (_shareableItem.IsValid)
                _shareableItem.Remove();
        }

        public void Share(GearItem item, Action<bool> onFinish)
        {
            var guilds = Di.Resolve<Guilds>();
            if (guilds == null)
            {
                if (onFinish != null)
                    onFinish(false);

                return;
            }

            var guild = guilds.GetMyGuild();
            if (guild == null)
            {
                AlertManager.Instance.ShowAlert("I_REWARD_GUILD_SHARE_ERROR_NO_GUILD");
                if (onFinish != null)
                    onFinish(false);

                return;
            }

            if (IsShareable(item) == false)
            {
                AlertManager.Instance.ShowAlert("I_REWARD_GUILD_SHARE_ERROR_WRONG_ITEM");
                if (onFinish != null)
                    onFinish(false);

                return;
            }

            // The request sends the stored TemplateID, Amount and Source, not the fields of the
            // passed item.
            GameMaster.Network.SendRequest(new GuildShareChatItemRequest(TemplateID, Amount, Source),
                request =>
                {
                    AlertManager.Instance.ShowAlert("I_REWARD_GUILD_SHARE_SUCCESS");
                    // Removing the entry means later reads of this data see it gone.
                    Clear();
                    if (onFinish != null)
                        onFinish(true);
                });
        }
    }
}
