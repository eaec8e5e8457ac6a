/*
 * Fills one PvP ranking row from a Config. Setup stores the config in a field before anything
 * else, because SetupAvatar and SetupLabels read it from there. It then writes the name, level and
 * score text and paints the background gray when the Id matches the current hero's profile ID,
 * black otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLPvpRankingSlot : MonoBehaviour
    {
        [SerializeField] private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        [SerializeField] private Image _background;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _score;

        private Config _config;

        public void Setup(Config config)
        {
            _config = config;

            SetupAvatar();
            SetupLabels();
            _background.color = config.Id == GameMaster.Hero.Profile.ID ? Color.gray : Color.black;
        }

        private void SetupAvatar()
        {
            // The avatar is optional; with none assigned, the row shows only the labels.
            if (_avatarConfig == null)
            {
                return;
            }

            var heroId = _config.Id;
            _avatarConfig.SetupAvatar(heroId);
            // An Id of zero or less hides the avatar after it has been set up.
            _avatarConfig.ChangeActive(heroId > 0);
        }

        private void SetupLabels()
        {
            _name.SetText(string.Format("{0}\nLevel: {1}", _config.Name, _config.Level));
            _score.SetText($"Score: {_config.Score}");
        }

        public class Config
        {
            public int Id;
            public string Name;
            public int Level;
            public int Score;
        }
    }
}
