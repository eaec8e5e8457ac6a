/*
 * Asks the player either to load an older hero (Mode.Load) or to confirm assigning the current
 * hero (Mode.Assign). Show breaks any tutorial and locks screen switching. OnDisable unlocks it
 * and clears CashedPlayerHero, which Load mode fills with the old hero's data. While the popup is
 * open, Update breaks any tutorial that becomes active. Load either reloads the game with the old
 * hero right away or after a confirmation alert. Assign confirms and then sends
 * UserSetGameCenterIDRequest.
 */
using TMPro;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLHeroChoicePopup : GenericPopupBehaviour
    {
        public enum Mode
        {
            Load,
            Assign
        }
        
        [SerializeField]
        private RawImage _avatar;
        
        [SerializeField]
        private TextMeshProUGUI _textInfo;
        
        [SerializeField]
        private QLButtonLoader _buttonLoad;
        
        [SerializeField]
        private QLButtonLoader _buttonCancel;

        private PlayerHero _oldHero;
        private Mode _mode;

        public override TweenBase Show(object parameter)
        {
            // Returns before the tutorial break and switching lock, so nothing needs undoing.
            if (!(parameter is Mode))
            {
                Log.Message(MessageType.Warning, "Incorrect parameter type, should be QLHeroChoicePopup.Mode");
                return HideAnimation();
            }
            QLTutorialManager.BreakTutorial();
            GameMaster.Switcher.LockScreenSwitching();
            _mode = (Mode) parameter;
            LoadHero();
            // Load mode with no old hero closes at once. OnDisable then undoes the lock taken
            // above.
            if (_mode == Mode.Load && _oldHero == null)
            {
                CloseSelf();
                return HideAnimation();
            }
            SetText();
            SetAvatar();
            SetButtons();
            return ShowAnimation();
        }

        protected override void UpdateLocalization()
        {
            // Refreshes only when an old hero has been loaded.
            if (Destroyed() || _oldHero == null)
                return;
            SetText();
        }

        protected override void OnDisable()
        {
            GameMaster.Switcher.UnlockScreenSwitching();
            GameMaster.World.PlayerHeroes.CashedPlayerHero = null;
            base.OnDisable();
        }

        private void LoadHero()
        {
            if (_mode == Mode.Load)
            {
                _oldHero = GameMaster.World.PlayerHeroes.GetOldHero();
                if (_oldHero != null)
                    GameMaster.World.PlayerHeroes.CashedPlayerHero = _oldHero.Data;
            }
        }

        private void SetButtons()
        {
            _buttonLoad.UpdateContent(_mode == Mode.Load ? Lexicon.GetByTextTag("B_LOAD") : Lexicon.GetByTextTag("T_YES"));
            _buttonCancel.UpdateContent(_mode == Mode.Load ? Lexicon.GetByTextTag("B_CANCEL") : Lexicon.GetByTextTag("T_NO"));
            _buttonCancel.SetColor(_mode == Mode.Load ? QLButtonColor.Red : QLButtonColor.Blue);
        }
        
        private void SetText()
        {
            if (_mode == Mode.Load)
            {
                var avatars = Di.Resolve<HeroAvatars>();
                // The text stays blank until the hero info arrives. The callback checks that the
                // popup and label still exist and gives up if the info is null.
                _textInfo.text = string.Empty;
                avatars.GetOrDownload((int)_oldHero.ID, (info) =>
                {
                    if(this == null || _textInfo == null || info == null)
                        return;
                    _textInfo.text = Lexicon.GetByTextTag("T_LOAD_OLD_HERO_INFO", info.Name, info.Level);
                });
            }
            else
                _textInfo.text = Lexicon.GetByTextTag("I_ASSIGN_CURRENT_HERO");
        }

        private void SetAvatar()
        {
            // Load shows the old hero's avatar, Assign the current hero's.
            var avatarId = _mode == Mode.Load ? _oldHero.ID : GameMaster.World.Hero.ID;
            // Initialized before the avatar is requested.
            HeroBodiesManager.Instance.Initialize();
            HeroAvatarGetter.GetAvatar(avatarId, texture2D =>
            {
                if(Destroyed() || Destroyed(_avatar))
                    return;
                _avatar.texture = texture2D;
            }, this);
        }
      
        private void Update()
        {
            if (QLTutorialManager.IsTutorialActive())
            {
                QLTutorialManager.BreakTutorial();
            }
        }

        /// <summary>
        /// Reloads by switching to the Empty screen and then, from its callback, to the Loading
        /// screen.
        /// </summary>
        private void Relaod()
        {
            CloseSelf();
            GameMaster.Switcher.UnlockScreenSwitching();
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty, null, () =>
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Loading, null, null, false);
            }
            );

        }

        /// <summary>
        /// In Load mode, cancelling makes the current hero active and reloads only if
        /// ChooseCurrentHero succeeds. The popup closes either way.
        /// </summary>
        public void OnClickCancel()
        {
            GameMaster.Switcher.UnlockScreenSwitching();
            if (_mode == Mode.Assign)
            {
                CloseSelf();
                return;
            }
            else if (GameMaster.World.PlayerHeroes.ChooseCurrentHero())
            {
                Relaod();
            }
            CloseSelf();
        }

        public void OnClickLoad()
        {
            if (_mode == Mode.Assign)
            {
                OnClickAssign();
            }
            else
            {
                // Reloads without asking only when no last hero ID is stored and the hero-created
                // flag does not exist. Otherwise the player must confirm.
                if (GameplaySettings.LastHeroID.Get() == 0 && !GameplaySettings.HeroCreated.Exists())
                {
                    GameplaySettings.BadgeDataInitialized.Set(false);
                    ReloadWithOldHero();
                }
                else
                {
                    AlertInfo alert = new AlertInfo()
                    {
                        Title = Lexicon.GetByTextTag("T_GAME_CENTER_CONFIRM_TITLE"),
                        Message = Lexicon.GetByTextTag("T_GAME_CENTER_CONFIRM_DESC"),
                        Buttons = new string[] { Lexicon.GetByTextTag("T_YES"), Lexicon.GetByTextTag("T_NO") },
                        QLButtonColors = new QLButtonColor[] { QLButtonColor.Blue, QLButtonColor.Blue},
                        AlertDelegate = delegate (AlertButtonType buttonIndex)
                        {
                            // Button1 is the first button listed, "yes". Any other answer does
                            // nothing.
                            if (buttonIndex == AlertButtonType.Button1)
                            {
                                GameplaySettings.BadgeDataInitialized.Set(false);
                                ReloadWithOldHero();
                            }
                        }
                    };
                    GameMaster.Alerts.AddAlert(alert);

                }
            }
        }

        private void ReloadWithOldHero()
        {
            // The server player ID is set from the user ID and the reload happens only if
            // switching to the old hero succeeded.
            if (GameMaster.World.PlayerHeroes.ChooseOldHero())
            {
                GameplaySettings.ServerPlayerID.Set(GameplaySettings.UserID.Get());
                Relaod();
            }
        }

        public void OnClickAssign()
        {
            AlertInfo alert = new AlertInfo()
            {
                Title = Lexicon.GetByTextTag("T_ARE_YOU_SURE"),
                Message = Lexicon.GetByTextTag("T_REMEMBER_PREVIOUS_PROGRESS_LOST"),
                Buttons = new string[] { Lexicon.GetByTextTag("T_YES"), Lexicon.GetByTextTag("T_NO") },
                QLButtonColors = new QLButtonColor[] { QLButtonColor.Red, QLButtonColor.Blue},
                AlertDelegate = delegate (AlertButtonType buttonIndex)
                {
                    // Any answer closes this popup and the account management popup. Only "yes"
                    // sends the request, and input stays blocked until the response arrives.
                    CloseSelf();
                    PopupManager.Instance.HidePopup(PopupType.AccountManagement);
                    if (buttonIndex == AlertButtonType.Button1)
                    {
                        InputBlocker.StartBlocking(BlockGroup.Loading);
                        GameMaster.Network.SendRequest<UserSetGameCenterIDRequest>(
                            new UserSetGameCenterIDRequest(GameplaySettings.UserID.Get()), delegate (UserSetGameCenterIDRequest request)
                            {
                                GameMaster.Switcher.UnlockScreenSwitching();
                                InputBlocker.EndBlocking(BlockGroup.Loading);
                            });
                    }
                }
            };
            GameMaster.Alerts.AddAlert(alert);
        }
    }
}
