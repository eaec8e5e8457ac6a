/*
 * Shows guild statistics per member in a looping grid, in either a current-week mode or an
 * all-time mode. Awake wires the grid's create and update delegates and resolves the services.
 * Each time the popup is enabled, the mode resets to Current and Setup requests the statistics.
 * SetSlots fills the grid when the data arrives, and UpdateButtons shows the mode. SetComponent
 * passes the chosen mode to each slot it updates.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLGuildStatPopup : GenericPopupBehaviour
    {
        public enum StatsMode
        {
            All,
            Current
        }
        
        [SerializeField]
        private QLLoopGrid _grid;
        [SerializeField]
        private TextMeshProUGUI _btnTextAllTime;
        [SerializeField]
        private TextMeshProUGUI _btnTextCurrent;
        [SerializeField]
        private Color _colorActiveBtn;
        [SerializeField]
        private Color _colorInactiveBtn;
        [SerializeField]
        private Button _buttonAlltime;
        [SerializeField]
        private Button _buttonCurrent;
        [SerializeField]
        private GameObject _objBtnAllTimeBg;
        [SerializeField]
        private GameObject _objBtnCurrentBg;
        
        [SerializeField]
        private QLGuildStatSlot _slotPrefab;

        private GuildMemberStatistics _statistics;
        private Guilds _guilds;
        private StatsMode _mode;

        protected override void Awake()
        {
            _grid.OnGridItemCreateExpandedDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetComponent;
            _guilds = Di.Resolve<Guilds>();
            _statistics = Di.Resolve<GuildMemberStatistics>();
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Reopening the popup always starts in Current mode, whatever was chosen last time.
            _mode = StatsMode.Current;
            Setup();
        }
        
        private void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            var member = itemObject as GuildMemberStats;
            var element = slot as QLGuildStatSlot;
            // Slots that are not a QLGuildStatSlot are skipped, and items that are null or not
            // stats leave the slot untouched.
            if(element == null)
                return;
            if (member != null)
            {
                element.Set(member, _mode);
            }
        }
        
        private MonoBehaviour CreateSlot(Transform parent)
        {
            var slot = Instantiate(_slotPrefab, parent, false);
            if (slot == null) return null;
            return slot;
        }
        

        private void Setup()
        {
            // SetSlots runs as the GetStatistics callback, while the buttons are updated straight
            // away.
            _statistics.GetStatistics(SetSlots);
            UpdateButtons();
        }

        private void SetSlots(List<GuildMemberStats> stats)
        {
            var myGuild = _guilds.GetMyGuild();
            if (myGuild == null)
            {
                Log.Message(MessageType.Warning, "Can't get my guild");
                return;
            }
            var player = myGuild.GetMember((int)GameMaster.Hero.ID);
            var members = myGuild.GetMembers(true, true);
            // The hero's own entry is put first, so the hero's stats lead the grid.
            members.Insert(0, player);
            _grid.RemoveAllGridItems();
            // Grid order follows the member list, not the stats list. Each stat whose hero ID
            // matches a member is added, and stats for heroes not in the list never appear.
            for (var i = 0; i < members.Count; i++)
            {
                var member = members[i];
                for (var j = 0; j < stats.Count; j++)
                {
                    if(member == null || stats[j] == null)
                        continue;
                    if(member.ID == stats[j].Hero.ID)
                        _grid.AddGridItem(stats[j]);
                }
            }
            _grid.Reposition(false);
        }

        private void UpdateButtons()
        {
            // The button for the chosen mode is disabled and gets the inactive text color and its
            // background. For example, in Current mode the all-time button stays clickable and
            // uses _colorActiveBtn.
            _buttonAlltime.interactable = _mode != StatsMode.All;
            _buttonCurrent.interactable = _mode != StatsMode.Current;
            _btnTextAllTime.color = _buttonAlltime.interactable ? _colorActiveBtn : _colorInactiveBtn;
            _btnTextCurrent.color = _buttonCurrent.interactable ? _colorActiveBtn : _colorInactiveBtn;
            _objBtnAllTimeBg.ChangeActive(!_buttonAlltime.interactable);
            _objBtnCurrentBg.ChangeActive(!_buttonCurrent.interactable);
        }

        public void OnClickSetModeAllTime()
        {
            _mode = StatsMode.All;
            Setup();
        }

        public void OnClickSetModeCurrent()
        {
            _mode = StatsMode.Current;
            Setup();
        }
    }
}
