/*
 * Shows one carousel item from the news popup: its big image, an entry button, and an optional
 * countdown updated every frame. A click sends the player to the first target the item defines.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewsTopView : ExtendedMonoBehaviour
    {
        private const string B_ENTER = "B_ENTER";
        private const string T_CRAFT_ENDED = "T_CRAFT_ENDED";
        private const string I_EVENT_WILL_END = "I_EVENT_WILL_END";

        [SerializeField] private QLButtonLoader _button;
        [SerializeField] private QLNewsArticleImage _bigImage;

        [SerializeField] private Transform _eventWIllEndInObject;
        [SerializeField] private TextMeshProUGUI _eventWillEndInTimer;

        private NewsTop _content { get; set; }
        private bool _executeTimer { get; set; }
        private int _timerCache { get; set; }
        /// <summary>
        /// Only a change of value rebuilds the text, so the per-frame Update reformats it at most
        /// once per distinct remaining value. The text is the localized prefix, a timer icon at
        /// size 16, and the time remaining.
        /// </summary>
        private int _timer
        {
            set
            {
                if (value == _timerCache) return;
                _timerCache = value;

                _eventWillEndInTimer.text = Lexicon.GetByTextTag(I_EVENT_WILL_END) + " <size=16>" + QLTextIconGetter.GetIconString(QLTextIconType.Timer, _eventWillEndInTimer.color) +
                                 "</size> " + StringFormatter.TimeWithSymbols(value);
            }
        }

        /// <summary>
        /// Stops if this view has been destroyed. The button gets the localized enter label only
        /// when the item has no target URL. The item is marked forced open, and the countdown is
        /// turned on or off from its ShowTime flag.
        /// </summary>
        public void SetContent(NewsTop newsTop)
        {
            if (this == null || this.Destroyed())
                return;

            _content = newsTop;

            if (string.IsNullOrEmpty(newsTop.TargetUrl))
            {
                _button.UpdateContent(Lexicon.GetByTextTag(B_ENTER));
            }
            _bigImage.Load(newsTop.BigGraphicsURL, false);
            _button.IsMaskEnabled = true;

            newsTop.MarkForcedOpen();
            SetupTimer();
        }

        /// <summary>
        /// Targets are checked in a fixed order: sub-event, URL, place, craft id, then craft tab.
        /// Only the first match is used. Each match sets static fields before switching the screen.
        /// If nothing matches, a warning is logged.
        /// </summary>
        public void OnClick()
        {
            if(_content == null)
            {
                return;
            }

            if(_content.TargetSubEvent != SubeventType.Unknown)
            {
                Log.Message(MessageType.Info, $"Going to open event {_content.TargetSubEvent}");
                QLNewEventsPanelBehaviour.SubEventTypeToCenterOn = _content.TargetSubEvent;
                GameMaster.Switcher.ShowEventPanel();
                return;
            }
            if(!string.IsNullOrEmpty(_content.TargetUrl))
            {
                Application.OpenURL(_content.TargetUrl);
                return;
            }
            if(_content.TargetPlace != Place.Unknown)
            {
                GameMaster.Switcher.GoToPlace(_content.TargetPlace, Tornelia.Questland.Battle.BattleLocationType.Unknown);
                return;
            }
            // A craft id that is not found shows an alert instead of opening the screen, and in
            // either case the later checks are skipped.
            if(_content.TargetCraftId > 0)
            {
                var challenge = GameMaster.World.ChallengeCrafts.GetById(_content.TargetCraftId);
                if (challenge != null)
                {
                    Log.Message(MessageType.Info, $"Going to open craft id {_content.TargetCraftId}");
                    SubChallengeCraftPanelBehaviour.ChallengeCraftToDisplayID = challenge.ID;
                    SubChallengeCraftPanelBehaviour.SubChallengeCraftToDisplayID = challenge.GetSingleSubchallenge().ID;
                    ChallengeCraftDetailsPanelBehaviour.ChallengeCraftID = challenge.ID;
                    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SubCraftChallengeDetails);
                }
                else
                {
                    Log.Message(MessageType.Warning, "NewsTop: Craft with id {0} not present.", _content.TargetCraftId);
                    AlertManager.Instance.ShowAlert(Lexicon.GetByTextTag(T_CRAFT_ENDED));
                }
                return;
            }

            if(_content.TargetCraftTabId > 0)
            {
                CraftChallengesMainPanelBehaviour.TabIdToScroll = _content.TargetCraftTabId;
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeCraft);
                return;
            }

            Log.Message(MessageType.Warning, "Cannot determine TopNews button target");
        }

        private void SetupTimer()
        {
            if(_content.ShowTime)
            {
                _eventWillEndInTimer.gameObject.Activate();
                _executeTimer = true;
            }
            else
            {
                _eventWillEndInTimer.gameObject.Deactivate();
                _executeTimer = false;
            }
        }

        /// <summary>
        /// The remaining time is EndTime minus the current server timestamp, truncated to an int,
        /// and it is only computed while the countdown is on.
        /// </summary>
        private void Update()
        {
            if (_executeTimer)
            {
                _timer = (int)(_content.EndTime - (int)ServerTimestamp.Get());
            }
        }
    }
}
