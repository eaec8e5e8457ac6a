/*
 * One row in a member-removal list. Setup fills in level, name, power and avatar from a hero,
 * using 0 or empty text when the hero is null. It enables the remove button only when the guild
 * allows removing that hero. RemoveFromGuild checks the same requirement again before asking the
 * guild to remove the member. If the local hero belongs to no guild after that, it switches to the
 * world screen.
 */
using Questland;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLGuildMemberRemoveSlotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _level;
        [SerializeField]
        private TextMeshProUGUI _name;
        [SerializeField]
        private TextMeshProUGUI _power;

        [SerializeField]
        private QLHeroInfoAvatarBehaviour _avater;
        [SerializeField]
        private QLButtonLoader _removeButton;

        private int _heroID;
        private Guild _guild;

        public void Setup(HeroInfo hero, Guild guild)
        {
            // A null hero maps to ID 0, and every later call in this row uses that value.
            _heroID = hero == null ? 0 : hero.ID;
            _guild = guild;

            _level.text = Lexicon.GetByTextTag("I_PVP_BATTLE_LEVEL", hero == null ? 0 : hero.Level);
            _name.text = hero == null || (hero.Name == null) ? string.Empty : hero.Name;
            _power.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", hero == null ? 0 : hero.Power);
            _avater.SetupAvatar(hero == null ? 0 : hero.ID);

            string requirementError;
            // With no guild the button is disabled. The requirement error text is not used here.
            _removeButton.IsEnabled = guild != null && guild.AreRemoveMemberRequirementsMet(_heroID, out requirementError);
            // The label reads LEAVE on the local hero's own row and REMOVE on every other row.
            _removeButton.UpdateContent(((long)GameMaster.Hero.ID == _heroID ? "LEAVE" : "REMOVE"));
        }

        public void RemoveFromGuild()
        {
            if (_guild == null) { return; }

            string error;
            // The check is repeated at click time because guild state can change after Setup. The
            // error is shown untranslated.
            if (!_guild.AreRemoveMemberRequirementsMet(_heroID, out error))
            {
                AlertManager.Instance.ShowUntranslatedAlert(error);
                return;
            }

            _guild.RemoveMember(_heroID, delegate (bool success, string err)
            {
                if (success)
                {
                    // A guild ID of zero or below after a successful removal means the local hero
                    // is no longer in a guild, so the view returns to the world screen.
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
        }

        public void ShowHero()
        {
            GameMaster.World.HeroProfiles.Show(_heroID);
        }
    }
}
