/*
 * Fills one row of the guild shop log: buyer name and avatar, item label, guild-experience price,
 * and time since purchase. Entries that are null or have a HeroID below 1 hide the row. Otherwise
 * the buyer's avatar data is fetched asynchronously, and UpdateData writes the texts when it
 * arrives.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLGuildShopLogSlot : MonoBehaviour
    {
        [SerializeField] private QLHeroInfoAvatarBehaviour _avatar;

        [SerializeField] private TextMeshProUGUI _txtName;
        [SerializeField] private TextMeshProUGUI _txtBought;
        [SerializeField] private TextMeshProUGUI _txtCost;
        [SerializeField] private TextMeshProUGUI _txtDate;

        private HeroAvatar _heroAvatar;
        private GuildShopSingleLog _log;

        public void SetSlot(GuildShopSingleLog log)
        {
            if(log == null)
            {
                gameObject.Deactivate();
                return;
            }

            // Stored before the HeroID check so UpdateData can read the label, price and timestamp
            // once the avatar data arrives.
            _log = log;

            if(log.HeroID < 1)
            {
                gameObject.Deactivate();
                return;
            }

            // The callback may run later. UpdateData checks whether the slot still exists before
            // touching it.
            HeroAvatars.Get(log.HeroID, avatarData => {
                _heroAvatar = avatarData;
                UpdateData();
            });
        }

        private void UpdateData()
        {
            // Unity's overloaded == reports a destroyed component as null, so a late callback
            // after destruction does nothing.
            if (this == null || this.Destroyed())
            {
                return;
            }

            if(_heroAvatar == null)
            {
                gameObject.Deactivate();
                return;
            }

            _txtName.text = _heroAvatar.Name == null ? string.Empty : _heroAvatar.Name;
            _txtBought.text = Lexicon.GetByTextTag("L_GUILDSHOP_LOG_BOUGHT", _log.Label);
            // The price is appended directly after the guild-experience icon markup. For example,
            // a price of 50 becomes the icon followed by "50", inserted into the localised text.
            _txtCost.text = Lexicon.GetByTextTag("L_GUILDSHOP_LOG_PRICE",
                QLTextIconGetter.GetIconString(QLTextIconType.GuildExp) + _log.Price);

            _txtDate.text = StringFormatter.TimeTillNow(_log.Timestamp);

            _avatar.SetupAvatar(_log.HeroID);
        }
    }
}
