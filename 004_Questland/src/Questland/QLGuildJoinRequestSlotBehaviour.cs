/*
 * Fills one row of the join-request list with a hero's level, name, power and avatar. The row's
 * buttons accept or reject the request or open that hero's profile. Setup stores the hero ID and
 * the guild for the button handlers.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLGuildJoinRequestSlotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _level;
        [SerializeField]
        private TextMeshProUGUI _name;
        [SerializeField]
        private TextMeshProUGUI _power;
        [SerializeField]
        private QLHeroInfoAvatarBehaviour _avatar;

        private int _heroID;
        private Guild _guild;

        public void Setup(HeroInfo hero, Guild guild)
        {
            _guild = guild;
            // A null hero yields ID 0, level 0, power 0 and an empty name instead of failing.
            _heroID = hero == null ? 0 : hero.ID;
            _level.text = Lexicon.GetByTextTag("I_PVP_BATTLE_LEVEL", hero == null ? 0 : hero.Level);
            _name.text = (hero == null || hero.Name == null) ? string.Empty : hero.Name;
            _power.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", hero == null ? 0 : hero.Power);
            _avatar.SetupAvatar(hero == null ? 0 : hero.ID);
        }

        public void AcceptJoinRequest()
        {
            // If Setup received no guild, the buttons do nothing.
            if (_guild == null)
            {
                return;
            }
            // Only failures are handled here, by showing the server's error text untranslated.
            _guild.HandleJoinRequest(_heroID, true, (success, error) =>
            {
                if (!success)
                {
                    AlertManager.Instance.ShowUntranslatedAlert(error);
                }
            });
        }

        public void RejectJoinRequest()
        {
            if (_guild == null)
            {
                return;
            }
            _guild.HandleJoinRequest(_heroID, false, (success, error) =>
            {
                if (!success)
                {
                    AlertManager.Instance.ShowUntranslatedAlert(error);
                }
            });
        }

        public void ShowHero()
        {
            GameMaster.World.HeroProfiles.Show(_heroID);
        }
    }
}
