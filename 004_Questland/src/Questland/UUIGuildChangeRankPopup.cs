/*
 * Lets the player change another guild member's rank to owner, officer or member. `Show` stores
 * the config. `SetButtons` covers each rank button with its hover object when the guild reports
 * that change is not allowed for `HeroID`. A click calls `SetRank`, and giving ownership goes
 * through a confirmation alert first. The guild reports back through `OnRankChanged`, which shows
 * any error, raises `GuildsUpdated` and closes the popup whether or not the change worked.
 */
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
    public class UUIGuildChangeRankPopup : GenericPopupBehaviour
    {
        public class Config
        {
            public Guild Guild;
            public int HeroID;
        }

        [SerializeField]
        private GameObject _buttonOwnerHover;
        [SerializeField]
        private GameObject _buttonOfficerHover;
        [SerializeField]
        private GameObject _buttonMemberHover;

        private Config _config;

        public override TweenBase Show(object parameter)
        {
            Setup(parameter as Config);
            return ShowAnimation();
        }

        // Control methods
        // -------------------------------------------------

        private void Setup(Config config)
        {
            // A null or wrongly typed parameter closes the popup at once, leaving `_config` unset.
            if (config == null)
            {
                Log.Message(MessageType.Warning, "Can't open GuildChangeRankPopup becouse given config is equal null");
                CloseSelf();
                return;
            }

            _config = config;

            SetButtons();
        }

        private void SetButtons()
        {
            if (_config.Guild == null)
            {
                Log.Message(MessageType.Warning, "Can't setup components becouse object Guild in config is equal null");
                CloseSelf();
                return;
            }

            // The member check looks up the current hero's own ID, while the rank rules below are
            // checked against the target `HeroID`.
            HeroInfo member = _config.Guild.GetMember((int)GameMaster.Hero.ID);

            if (member == null)
            {
                Log.Message(MessageType.Warning, "Can't setup components becouse member with id: " + _config.HeroID);
                CloseSelf();
                return;
            }

            string message = null;

            // A hover object is active when the action is not allowed; the `out` messages are
            // written and not used here.
            _buttonOwnerHover.SetActive(!_config.Guild.CanGiveOwnership(_config.HeroID, out message));
            _buttonOfficerHover.SetActive(!_config.Guild.AreEditMemberRequirementsMet(_config.HeroID, GuildRankType.Officer, out message));
            _buttonMemberHover.SetActive(!_config.Guild.AreEditMemberRequirementsMet(_config.HeroID, GuildRankType.Member, out message));
        }

        // Event methods
        // -------------------------------------------------

        private void SetRank(GuildRankType rankType)
        {
            if (_config.Guild == null)
            {
                Log.Message(MessageType.Warning, "Can't set guild rank becouse object Guild in config is equal null");
                CloseSelf();
                return;
            }

            HeroInfo member = _config.Guild.GetMember(_config.HeroID);

            if (member == null)
            {
                Log.Message(MessageType.Warning, "Can't set guild rank for hero with id: " + _config.HeroID);
                CloseSelf();
                return;
            }

            // Owner goes through the ownership transfer call and every other rank through the
            // member edit; both report to `OnRankChanged`.
            if (rankType == GuildRankType.Owner)
            {
                _config.Guild.GiveOwnership(_config.HeroID, OnRankChanged);
            }
            else
            {
                _config.Guild.EditMember(_config.HeroID, rankType, OnRankChanged);
            }
        }

        private void OnRankChanged(bool success, string error)
        {
            if (!success)
            {
                // The error text comes straight from the guild callback and is shown untranslated.
                AlertManager.Instance.ShowUntranslatedAlert(error);
            }

            // Raised on failure too, so guild views refresh either way before the popup closes.
            GameMaster.Events.Rise(GameEventType.GuildsUpdated);
            CloseSelf();
        }

        public void OnClickOwner()
        {
            if (_config.Guild == null)
            {
                return;
            }

            HeroInfo member = _config.Guild.GetMember(_config.HeroID);

            if (member == null)
            {
                Log.Message(MessageType.Warning, "Can't get hero with id: ", _config.HeroID);
                return;
            }

            var alert = new AlertInfo();
            alert.Title = Lexicon.GetByTextTag("T_GUILD_CHANGE_OWNER_ALERT_TITLE");
            alert.Message = Lexicon.GetByTextTag("T_GUILD_CHANGE_OWNER_ALERT_DESC", member.Name);
            alert.Buttons = new[] { Lexicon.Get(LexiconTags.B_CHANGE), Lexicon.Get(LexiconTags.B_CANCEL) };
            alert.ButtonColors = new[] { PaletteColors.Button_Confirm, PaletteColors.Button_Cancel };
            // Only the first button confirms and transfers ownership; cancel or any other button
            // just dismisses the alert.
            alert.AlertDelegate = delegate (AlertButtonType buyButtonIndex)
            {
                switch (buyButtonIndex)
                {
                    case AlertButtonType.Button1:
                        SetRank(GuildRankType.Owner);
                        break;
                    case AlertButtonType.Button2:
                        break;
                    default:
                        break;
                }
            };
            GameMaster.Alerts.AddAlert(alert);
        }

        public void OnClickOfficer()
        {
            SetRank(GuildRankType.Officer);
        }

        public void OnClickMember()
        {
            SetRank(GuildRankType.Member);
        }
    }
}
