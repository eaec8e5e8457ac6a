/*
 * One member row in a guild list, with optional hover blockers, an options menu and a rank badge.
 * Setup records the hero ID and guild, fills in the text fields with 0 or empty values for a null
 * hero, then sets up the last-active label and which action hovers are shown. The actions (private
 * chat, change rank, remove, show profile) use the stored ID and guild. Change rank and remove
 * also close the options menu. After a rank change, a GuildMemberInfoChanged event is raised so
 * other views can refresh.
 */
using DataEntity;
using Tornelia.Stone.Extensions;
using Questland;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLGuildMemberSlotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        [SerializeField]
        private TextMeshProUGUI _level;
        [SerializeField]
        private TextMeshProUGUI _name;
        [SerializeField]
        private TextMeshProUGUI _power;
        [SerializeField]
        private TextMeshProUGUI _lastActiveText;
        [SerializeField]
        private TextMeshProUGUI _fameLevelText;

        [SerializeField]
        private GameObject _sendMessageHover;
        [SerializeField]
        private GameObject _removeFromGuildHover;
        [SerializeField]
        private GameObject _changeRankHover;

        [Header("Optional")]
        [SerializeField]
        private GameObject _optionsParent;
        [SerializeField]
        private QLGuildRankImageComponent _rankImage;

        private int _heroID;
        private Guild _guild;

        public void Setup(HeroInfo hero, Guild guild)
        {
            _heroID = hero == null ? 0 : hero.ID;
            _guild = guild;

            _level.text = Lexicon.GetByTextTag("I_PVP_BATTLE_LEVEL", hero == null ? 0 : hero.Level);
            // With a guild, the name is formatted together with the guild shortcut in the dark
            // shortcut colour. Without a guild, the plain name is shown.
            _name.text = hero == null || (hero.Name == null) ? string.Empty : _guild == null ? hero.Name : Guild.FormatNameWithShortcut(_name, hero.Name, _guild.Shortcut, Guild.SHORTCUT_COLOR_DARK);
            // Power is passed as a formatted string, so a null hero shows the literal "0".
            _power.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", hero == null ? "0" : StringFormatter.StatNumber(hero.Power));

            if (_avatarConfig != null)
            {
                _avatarConfig.SetupAvatar(_heroID);
                // The avatar stays hidden for ID 0, which is what a null hero maps to.
                _avatarConfig.ChangeActive(_heroID > 0);
            }

            SetupLastActive();

            if (_fameLevelText != null)
            {
                _fameLevelText.text = QLTextIconGetter.GetIconString(QLTextIconType.Fame, Color.white) + " " + Lexicon.GetByTextTag("I_PVP_BATTLE_LEVEL", hero == null ? 0 : hero.FameLevel);
            }

            SetComponents();
        }

        private void SetupLastActive()
        {
            if (_lastActiveText == null) { return; }

            HeroInfo memberInfo = _guild == null ? null : _guild.GetMember(_heroID);

            // Last-active time is shown only for a listed member of the guild the local hero
            // belongs to. Rows of other guilds hide the label.
            if (_guild == null || (memberInfo == null) || (_guild.ID != GameMaster.Hero.Stats.GuildID))
            {
                _lastActiveText.gameObject.Deactivate();
                return;
            }

            _lastActiveText.text = memberInfo.LastActive("#A7E13D");
            _lastActiveText.gameObject.Activate();
        }

        private void SetComponents()
        {
            if (_sendMessageHover != null)
            {
                // This hover is active only on the local hero's own row.
                _sendMessageHover.SetActive((long)GameMaster.Hero.ID == _heroID);
            }

            string requirementError;
            if (_removeFromGuildHover)
            {
                // The remove hover is active when there is no guild or when removing this hero is
                // not allowed.
                _removeFromGuildHover.SetActive(_guild == null || !_guild.AreRemoveMemberRequirementsMet(_heroID, out requirementError));
            }
            if (_changeRankHover)
            {
                if (_guild == null)
                {
                    _changeRankHover.SetActive(true);
                }
                else
                {
                    // The local hero's own membership decides the rank menu. An owner always gets
                    // it. Anyone else gets it only if the target can be set to Member or to
                    // Officer.
                    HeroInfo member = _guild.GetMember((int)GameMaster.Hero.ID);
                    bool changeRankMenu = (member != null && member.GuildRank == GuildRankType.Owner) ||
                        _guild.AreEditMemberRequirementsMet(_heroID, GuildRankType.Member, out requirementError) ||
                        _guild.AreEditMemberRequirementsMet(_heroID, GuildRankType.Officer, out requirementError);

                    _changeRankHover.SetActive(!changeRankMenu);
                }
            }
            if (_rankImage != null)
            {
                HeroInfo member = _guild == null ? null : _guild.GetMember(_heroID);
                // A hero not found in the guild shows the None rank.
                _rankImage.Set(member == null ? GuildRankType.None : member.GuildRank);
            }
        }

        private void OnGuildRankChanged()
        {
            // The `this != null` test uses Unity's destroyed-object check, because the popup
            // callback can arrive after this row is gone. The event is raised either way.
            if (this != null && enabled)
            {
                HideOptions();
            }
            GameMaster.Events.Rise(GameEventType.GuildMemberInfoChanged);
        }

        public void PrivateChat()
        {
            // Chat is looked up through the resolver on each call. When it is missing, a warning
            // is logged and nothing else happens.
            Chat chat = Di.Resolve<Chat>();
            if (chat == null)
            {
                GLog.Warning("missing chat in guild member slot");
                return;
            }

            chat.StartPrivateChat(_heroID);
        }

        public void ChangeRank()
        {
            UUIGuildChangeRankPopup.Config config = new UUIGuildChangeRankPopup.Config
            {
                Guild = _guild,
                HeroID = _heroID
            };

            // OnGuildRankChanged is passed to the popup as its callback, and the options menu
            // closes right away.
            PopupManager.Instance.ShowPopup(PopupType.GuildChangeRank, config, null, OnGuildRankChanged);
            HideOptions();
        }

        public void RemoveFromGuild()
        {
            if (_guild == null) { return; }

            string error;
            if (!_guild.AreRemoveMemberRequirementsMet(_heroID, out error))
            {
                AlertManager.Instance.ShowUntranslatedAlert(error);
                return;
            }

            // The options menu is hidden right after the request is sent, before its result
            // arrives.
            _guild.RemoveMember(_heroID, delegate (bool success, string err)
            {
                if (success)
                {
                    if (GameMaster.Hero.Stats.GuildID <= 0)
                    {
                        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World);
                    }
                }
                else
                {
                    AlertManager.Instance.ShowUntranslatedAlert(err);
                }
            });

            HideOptions();
        }

        public void ShowHero()
        {
            GameMaster.World.HeroProfiles.Show(_heroID);
        }

        public void ShowOptions()
        {
            // When the options have their own Canvas, it draws 15 above the current popup depth so
            // the menu appears over the open popup.
            Canvas canvas = _optionsParent.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.overrideSorting = true;
                canvas.sortingOrder = PopupManager.Instance.CurrentPopupDepth() + 15;
            }

            _optionsParent.SetActive(true);
        }

        public void HideOptions()
        {
            _optionsParent.SetActive(false);
        }
    }
}
