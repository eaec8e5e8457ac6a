/*
 * Shows one saved hero account as a row and lets the player switch to it. Setup copies the
 * account's server, name, level, ID and last login into the labels, tints the row by whether it is
 * the current account, and fills an avatar that is created on first use. Login later uses the same
 * stored account, running the switch inside a callback handed to HeroAccounts.BeforeHeroChange.
 */
using DataEntity;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class HeroAccountSlotBehaviour : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _server;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _level;
        [SerializeField] private TextMeshProUGUI _id;
        [SerializeField] private TextMeshProUGUI _lastLogin;
        [SerializeField] private GameObject _button;
        [SerializeField] private RectTransform _avatarContainer;
        [SerializeField] private Image _background;

        [Header("Colors")]
        [SerializeField] private Color _activeBackground;
        [SerializeField] private Color _inactiveBackground;
        [SerializeField] private Color _activeText;
        [SerializeField] private Color _inactiveText;
        
        /// <summary>
        /// Written by Setup and read by Login, so Setup must run before the login button is used.
        /// </summary>
        private HeroAccounts.HeroInfo _info;
        private QLHeroInfoAvatarBehaviour _avatar;
        public void Setup(HeroAccounts.HeroInfo info)
        {
            _info = info;
            _server.text = ServerTypeHelper.GetLongName(info.Server);
            _name.text = info.Name;
            _level.text = info.Level.ToString();
            _id.text = info.ID.ToString();
            _lastLogin.text = info.GetLastLoginDate();
            // The switch button is shown only on rows whose account is not the current one.
            _button.ChangeActive(!info.Current);
            _name.color = info.Current ? _activeText : _inactiveText;
            _server.color = info.Current ? _activeText : _inactiveText;
            _background.color = info.Current ? _activeBackground : _inactiveBackground;
            // The avatar is created on the first Setup and reused when the slot is set up again;
            // if creation returns null, the avatar is skipped now and creation is retried on the
            // next Setup.
            if (_avatar == null)
            {
                _avatar = ResourceLoader.CreateHeroAvatar(_avatarContainer, Vector2.zero, (int)_avatarContainer.sizeDelta.x);
            }

            if (_avatar != null)
            {
                _avatar.SetupAvatar(info.AvatarConfig);
            }
        }

        public void Login()
        {
            // Nothing below runs until BeforeHeroChange invokes this callback.
            HeroAccounts.BeforeHeroChange(() =>
            {
                if (!ServerRegions.Reload(_info.Server, _info.ID, out var errorText, false))
                {
                    // A failed reload only shows the error text; the gender check and the network
                    // reload below still run.
                    AlertManager.Instance.ShowUntranslatedAlert(errorText);
                }

                // The main hero body is changed only when its gender differs from the target
                // account's avatar gender.
                if (GameMaster.Hero.Profile.Gender != _info.AvatarConfig.Gender)
                {
                    HeroBodiesManager.MainHeroBody.ChangeGender(_info.AvatarConfig.Gender, null);
                }
                NetworkManager.Reload();
            });
        }
    }
}
