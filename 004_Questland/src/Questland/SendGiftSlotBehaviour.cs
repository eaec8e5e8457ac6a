/*
 * Fills one member row in the send-gift list. Set stores the hero, the gift item and two callbacks
 * from the popup, then Setup refreshes the icon, assigned count, texts, avatar, last-active text
 * and guild rank. A click passes the hero ID to the assign callback and then reads the count back
 * through the amount delegate, so the number shown comes from the popup's state. A row for the
 * local player, where the hero ID equals GameMaster.Hero.ID, hides the _toDisableWhenOurSlot
 * objects and uses _colorForTextsOnOurSlot for its texts. A null hero leaves the texts empty and
 * hides the rank.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class SendGiftSlotBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The elements stripped from the gift icon; the same value is the key for fetching the
        /// icon from the pool, so pool type and config match.
        /// </summary>
        public static QLItemIcon.RemovableElement IconsPoolType = 
            QLItemIcon.RemovableElement.Enahance |
            QLItemIcon.RemovableElement.Price |
            QLItemIcon.RemovableElement.Selected |
            QLItemIcon.RemovableElement.Amount |
            QLItemIcon.RemovableElement.Frame |
            QLItemIcon.RemovableElement.Level;
        
        /// <summary>
        /// Returns how many gifts the popup has assigned to the given hero ID.
        /// </summary>
        public delegate int GetAssignedAmountForHeroId(int id);
        
        [SerializeField] private QLGuildRankImageComponent _heroRank;
        [SerializeField] private QLHeroInfoAvatarBehaviour _heroAvatar;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _level;
        [SerializeField] private TextMeshProUGUI _power;
        [SerializeField] private TextMeshProUGUI _trophies;
        [SerializeField] private TextMeshProUGUI _assignedAmount;
        [SerializeField] private TextMeshProUGUI _lastActive;
        [SerializeField] private SwitchBehaviour _isAnythingAssigned;
        [SerializeField] private RectTransform _iconParent;
        [SerializeField] private int _iconSize;
        [SerializeField] private GameObject[] _toDisableWhenOurSlot;
        [SerializeField] private Color _colorForTextsOnOurSlot;
        [SerializeField] private Color _colorForTextsOnOtherSlot;
        [SerializeField] private Color _colorOfPower;
        
        private Action<int> _onClickedAssign;
        private GetAssignedAmountForHeroId _getAmountForId;

        private GearItem _giftItem;
        private QLItemIcon _itemIcon;
        private HeroInfo _heroInfo;
        
        public void Set(HeroInfo hero, 
            GearItem giftItem, 
            Action<int> onClickCallback, 
            GetAssignedAmountForHeroId del)
        {
            _heroInfo = hero;
            _giftItem = giftItem;
            // A null item or hero only logs a warning; Setup still runs, and each step handles
            // null on its own.
            if (_giftItem == null)
            {
                GLog.Warning("Gived giftItem is null in SendGiftSlotBehaviour");
            }
            if (_heroInfo == null)
            {
                GLog.Warning("hero avatar is null in SendGiftSlotBehaviour");
            }
            _onClickedAssign = onClickCallback;
            _getAmountForId = del;
            Setup();
        }

        private void Setup()
        {
            SetupItemIcon();
            SetupAmount();
            SetupName();
            SetupLevel();
            SetupOurSlot();
            SetupPower();
            SetupTrophies();
            SetupAvatar();
            SetupLastActive();
            SetupHeroRank();
        }

        private void SetupHeroRank()
        {
            var member = _heroInfo;
            if (member == null)
            {
                _heroRank.gameObject.Deactivate();
                return;
            }

            _heroRank.gameObject.Activate();
            _heroRank.Set(member.GuildRank);
        }

        public void OnClick()
        {
            if (_heroInfo == null)
            {
                return;
            }
            // The callback may refuse the assignment, so SetupAmount reads back whatever count
            // results.
            _onClickedAssign?.Invoke(_heroInfo.ID);
            SetupAmount();
        }

        private void SetupItemIcon()
        {
            if (_giftItem == null)
            {
                _iconParent.gameObject.Deactivate();
                return;
            }
            
            var icon = GetIcon();
            if (icon == null)
            {
                _iconParent.gameObject.Deactivate();
                GLog.Warning("Can't get icon from pool in choose gift popup slot behaviour");
                return;
            }
            _iconParent.gameObject.Activate();
            icon.Set(new QLItemIcon.Config
            {
                Item = _giftItem,
                ElementsToRemove = IconsPoolType,
                IconSize = _iconSize,
                ColliderEnabled = false
            });
        }

        private QLItemIcon GetIcon()
        {
            // Fetched from the pool once and kept for later Set calls on this row.
            return _itemIcon ?? (_itemIcon = PoolsManagerBehaviour.GetIcon(IconsPoolType, _iconParent));
        }

        private void SetupAmount()
        {
            if (_getAmountForId == null)
            {
                GLog.Warning("Get Amount For Id delegate is null in SendGiftSlotBehaviour");
                return;
            }

            // A null hero is looked up as ID 0. A count of 0 or less only hides the assigned badge
            // and leaves the old number text unchanged.
            int i = _getAmountForId.Invoke(_heroInfo?.ID ?? 0);
            if (i <= 0)
            {
                _isAnythingAssigned.Value = false;
                return;
            }

            _isAnythingAssigned.Value = true;
            _assignedAmount.text = i.ToString();
        }

        private void SetupOurSlot()
        {
            int i = 0, l = _toDisableWhenOurSlot.Length;
            while (i < l)
            {
                var go = _toDisableWhenOurSlot[i];
                // Each object stays visible unless this row belongs to the local player.
                go.ChangeActive(_heroInfo == null || _heroInfo.ID != GameMaster.Hero.ID);
                i++;
            }
        }

        private void SetupAvatar()
        {
            // Unity's overloaded == makes a destroyed component compare equal to null, so this
            // guard also skips rows that have been destroyed.
            if (this == null || this.Destroyed())
                return;
            _heroAvatar.SetupAvatar(_heroInfo?.ID ?? 0);
        }

        private void SetupName()
        {
            if (this == null || this.Destroyed())
                return;
            var color = _heroInfo != null && _heroInfo.ID == GameMaster.Hero.ID ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
            _name.color = color;
            _name.text = _heroInfo != null ? _heroInfo.Name : string.Empty;
        }

        private void SetupLevel()
        {
            if (this == null || this.Destroyed())
                return;
            var color = _heroInfo != null && _heroInfo.ID == GameMaster.Hero.ID ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
            _level.color = color;
            // Shows the localized short level tag in upper case followed by the level number.
            _level.text = _heroInfo == null ? string.Empty : Lexicon.GetByTextTag("T_LEVEL_SHORTCUT").ToUpper() + _heroInfo.Level;
        }

        private void SetupPower()
        {
            if (this == null || this.Destroyed())
                return;
            // Other members' power uses its own colour instead of the shared text colour.
            var color = _heroInfo != null && _heroInfo.ID == GameMaster.Hero.ID ? _colorForTextsOnOurSlot : _colorOfPower;
            _power.color = color;
            // A missing hero shows a power of 0 instead of an empty text.
            _power.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", (_heroInfo != null ? _heroInfo.Power : 0).StatNumber());
        }

        private void SetupTrophies()
        {
            if (this == null || this.Destroyed())
                return;
            var color = _heroInfo != null && _heroInfo.ID == GameMaster.Hero.ID ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
            _trophies.color = color;
            _trophies.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_TROPHIES", (_heroInfo != null ? _heroInfo.Trophies : 0).StatNumber());
        }

        private void SetupLastActive()
        {
            // Passes a fixed colour string to LastActive.
            _lastActive.text = _heroInfo != null 
                ? _heroInfo.LastActive("#A7E13D") 
                : string.Empty;
        }
    }
}
