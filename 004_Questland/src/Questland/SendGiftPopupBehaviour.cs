/*
 * A popup for splitting a stack of one gift item among guild members. Show takes a Config with the
 * item and an optional member hero ID. With an ID of 1 or more only that member is listed, and the
 * sorting and random-send controls are hidden. Each slot click calls OnAssigned, which adds one to
 * that member's count while items remain unassigned, and the chosen-gift slot shows the running
 * total. OnClickSendGift sends a copy of the counts, lowers the local item amount by the total,
 * clears the counts and closes the popup.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class SendGiftPopupBehaviour : GenericPopupBehaviour
    {
        public class Config
        {
            public GearItem ChosenGift;
            public int memberHeroID;
        }

        [SerializeField] private QLLoopGrid _grid;
        [SerializeField] private SendGiftSlotBehaviour _prefab;
        [SerializeField] private GiftItemSlotBehaviour _chosenGiftSlot;
        [SerializeField] private TextMeshProUGUI[] _sortByTexts;
        [SerializeField] private SortingMembersButton[] _sortButtons;
        [SerializeField] private SwitchBehaviour _isSortingVisible;
        [SerializeField] private QLButtonLoader _btnSendRandom;
        
        /// <summary>
        /// Holds the ID of the item from the previous Setup, or -1 when there was none, so that
        /// reopening with the same item keeps its assignments.
        /// </summary>
        private long _lastlyChosenId;
        /// <summary>
        /// Counts how many times a slot holding a hero with ID 0 has rebuilt the list since the
        /// last Setup.
        /// </summary>
        private int _invalidDataCount;
        
        private const int MAX_INVALID_DATA_COUNT = 3;
        private readonly Dictionary<int, int> _memberIdToAssignedAmount = new Dictionary<int, int>();

        private PoolObjectsSaver _saver;
        private GearItem _item;
        private int _memberToShowHeroID;
        
        /// <summary>
        /// Static, so the chosen sort order carries over to later openings and to other instances.
        /// </summary>
        private static HeroInfo.SortingType _selectedSortingType;

        private HeroInfo.SortingType SelectedSortType
        {
            get => _selectedSortingType;
            set
            {
                // Setting the current value returns early, so no grid rebuild happens.
                if (value == _selectedSortingType)
                {
                    return;
                }
                
                _selectedSortingType = value;
                SetupSlots();
                SetupSortTypeTexts();
                SetupSortButtons();
            }
        }

        /// <summary>
        /// Sums all assigned counts; for example {5: 2, 9: 1} gives 3.
        /// </summary>
        private int TotalAmount
        {
            get
            {
                int i = 0;
                foreach (var kvp in _memberIdToAssignedAmount)
                {
                    i += kvp.Value;
                }

                return i;
            }
        }

        protected override void Awake()
        {
            _grid.OnGridItemCreateDelegate += CreateGridSlot;
            _grid.OnUpdateGridItemDelegate += UpdateGridSlot;
            if (_saver == null)
            {
                _saver = _grid.gameObject.AddComponent<PoolObjectsSaver>();
                base.Awake();
            }
        }
        
        public override TweenBase Show(object parameter)
        {
            _memberToShowHeroID = 0;
            Setup(parameter as Config);
            return base.Show(parameter);
        }

        private void Setup(Config config)
        {
            _invalidDataCount = 0;
            _item = config?.ChosenGift;
            _chosenGiftSlot.Setup(_item);
            // Assignments are dropped when there is no item or when the item differs from the last
            // one; with the same item the counts from the previous opening stay.
            if (_item == null || _lastlyChosenId != _item.ID)
            {
                _chosenGiftSlot.SetAmount(0);
                _memberIdToAssignedAmount.Clear();
            }

            _memberToShowHeroID = config?.memberHeroID ?? 0;
            _lastlyChosenId = _item?.ID ?? -1;
            SetupSlots();
            SetupSortTypeTexts();
            SetupSortButtons();
            SetupButtons();
        }
        
        private void SetupSlots()
        {
            _grid.RemoveAllGridItems();
            List<HeroInfo> membersInfo;
            // An ID below 1 means the whole guild, sorted by the selected type; otherwise the list
            // holds just the one member.
            if (_memberToShowHeroID < 1)
            {
                membersInfo = GetGuildMembers();
                // With no guild or no members the grid is cleared and repositioned but left empty.
                if(membersInfo == null || membersInfo.Count <= 0)
                {
                    _grid.Reposition();
                    return;
                }
            }
            else
            {
                membersInfo = GetGuildMember(_memberToShowHeroID);
            }
            _grid.AddGridItems(membersInfo);
            _grid.Reposition();
        }

        private List<HeroInfo> GetGuildMember(int memberHeroID)
        {
            var guilds = Di.Resolve<Guilds>();
            var myGuild = guilds.GetMyGuild();
            if (myGuild == null)
            {
                return null;
            }

            return new List<HeroInfo> { myGuild.GetMember(memberHeroID) };
        }

        private List<HeroInfo> GetGuildMembers()
        {
            var guilds = Di.Resolve<Guilds>();
            var myGuild = guilds.GetMyGuild();
            if (myGuild == null)
            {
                return null;
            }

            var list = myGuild.GetMembers(false, true);
            list.SortList(SelectedSortType);
            return list;
        }

        private void UpdateGridSlot(object item, MonoBehaviour behaviour, int slotindex)
        {
            HeroInfo hero = item as HeroInfo;
            SendGiftSlotBehaviour slot = behaviour as SendGiftSlotBehaviour;
            if (slot == null)
            {
                GLog.Warning("slot of ql loop grid is null");
                return;
            }
            
            if (hero == null)
            {
                GLog.Warning("Received guild member hero info in Update grid slot is null");
                return;
            }
            
            // A hero with ID 0 triggers a full rebuild of the list, at most MAX_INVALID_DATA_COUNT
            // times per Setup. After three such rebuilds the slot is filled with that hero anyway.
            if (hero.ID == 0 && _invalidDataCount < MAX_INVALID_DATA_COUNT)
            {
                _invalidDataCount++;
                SetupSlots();
                return;
            }
            
            // The slot receives callbacks instead of the dictionary, so its count display always
            // reads the popup's current state.
            slot.Set(hero, _item, OnAssigned, GetAssignedAmountForHeroId);
        }

        private int GetAssignedAmountForHeroId(int id)
        {
            // TryGetValue leaves i at 0 for members with nothing assigned.
            _memberIdToAssignedAmount.TryGetValue(id, out int i);
            return i;
        }

        private void OnAssigned(int heroId)
        {
            // Checked before adding. For example, with Amount 3 and 2 assigned, one item remains,
            // so the click goes through and the total becomes 3; the next click is refused with an
            // alert.
            if (!IsEnough())
            {
                AlertManager.Instance.ShowAlert("I_ALERT_CANT_ASSIGN_MORE_GIFTS");
                return;
            }
            
            if (!_memberIdToAssignedAmount.ContainsKey(heroId))
            {
                _memberIdToAssignedAmount[heroId] = 1;
            }
            else
            {
                _memberIdToAssignedAmount[heroId]++;
            }
            
            _chosenGiftSlot.SetAmount(TotalAmount);
        }

        private bool IsEnough()
        {
            // A missing item or a non-positive amount allows no assignment at all.
            if (_item == null || _item.Amount <= 0)
            {
                return false;
            }

            int i = _item.Amount;
            foreach (var kvp in _memberIdToAssignedAmount)
            {
                i -= kvp.Value;
            }

            return i > 0;
        }

        private SendGiftSlotBehaviour CreateGridSlot()
        {
            return Instantiate(_prefab, _grid.transform, false);
        }
        
        public void OnClickReset()
        {
            _memberIdToAssignedAmount.Clear();
            _chosenGiftSlot.SetAmount(0);
            // Rebuilds with the same item and member; the dictionary is already empty, so every
            // slot shows zero.
            Setup(new Config { ChosenGift = _item, memberHeroID = _memberToShowHeroID});
        }
        
        public void OnClickOpenSortinOptions()
        {
            _isSortingVisible.Value = !_isSortingVisible.Value;
        }

        public void SetSorting(int i)
        {
            // The int from the UI is cast directly to SortingType; the setter rebuilds slots,
            // texts and buttons only when the value changes.
            SelectedSortType = (HeroInfo.SortingType)i;
            _isSortingVisible.Value = false;
        }

        public void SetupSortTypeTexts()
        {
            int i = 0, l = _sortByTexts.Length;
            while (i < l)
            {
                var txt = _sortByTexts[i];
                txt.text = Lexicon.GetByTextTag("I_SORT_ORDER_BY_TEXT", GetSortTypeName());
                ++i;
            }
        }

        private string GetSortTypeName()
        {
            return HeroInfo.SortingTypeName(SelectedSortType);
        }

        private void SetupSortButtons()
        {
            // The sorting panel is shown only in whole-guild mode.
            _isSortingVisible.gameObject.ChangeActive(_memberToShowHeroID < 1);
            int i = 0, l = _sortButtons.Length;
            while (i < l)
            {
                var btn = _sortButtons[i];
                btn.IsActive.Value = btn.Type == SelectedSortType;
                ++i;
            }
        }

        private void SetupButtons()
        {
            _btnSendRandom.gameObject.ChangeActive(_memberToShowHeroID < 1);
        }

        public void OnClickSendToRandom()
        {
            Action sendGifts = () =>
            {
                if (_item == null)
                {
                    return;
                }
                List<HeroInfo> membersInfo = GetGuildMembers();
                if (membersInfo != null && membersInfo.Count > 0)
                {
                    // Picks random members one at a time until no items remain unassigned, so the
                    // same member can be picked several times. Each OnAssigned call lowers the
                    // remaining amount until IsEnough turns false.
                    while (IsEnough())
                    {
                        var memberInfo = membersInfo[UnityEngine.Random.Range(0, membersInfo.Count)];
                        if (memberInfo == null)
                        {
                            continue;
                        }
                        OnAssigned(memberInfo.ID);
                    }
                }
                // Sends even when nothing could be assigned, in which case OnClickSendGift shows
                // the choose-player alert.
                OnClickSendGift();
            };

            // The random split runs only after the user accepts the confirmation popup.
            PopupManager.Instance.ShowPopup(PopupType.ConfirmationPopup,
                new Dictionary<string, object>
                {
                    {"confirmAction", sendGifts},
                    {"textToShow", Lexicon.GetByTextTag("I_CONFIRM_RANDOM_SEND")},
                });
        }
        
        public void OnClickSendGift()
        {
            if (_item == null)
            {
                GLog.Error("Cant's send null gift");
                return;
            }
            
            int totalAmount = TotalAmount;
            if (totalAmount <= 0)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_CHOOSE_PLAYER_FOR_GIFT");
                return;
            }
                
            // The dictionary is copied into the request, so the Clear call below does not empty
            // the data being sent.
            var request = new ItemSendGiftBoxRequest(new Dictionary<int, int>(_memberIdToAssignedAmount), _item.ID);
            // The local item amount is lowered by the total right away, before the request is
            // sent.
            GameMaster.World.Items.ChangeItemAmount(_item, -totalAmount );
            GameMaster.Network.SendRequest(request);
            _memberIdToAssignedAmount.Clear();
            CloseSelf();
            AlertManager.Instance.ShowAlert("I_GIFTS_SEND_ALERT_INFO");
        }
    }
}
