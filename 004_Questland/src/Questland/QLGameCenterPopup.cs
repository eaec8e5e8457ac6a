/*
 * Shows a popup that asks the player to sign in to the platform's game service or, if already
 * signed in, offers to link the current hero by name. Show samples the authentication state once
 * into _isLogged, and that flag then drives the text, the buttons and what Confirm does. A guide
 * NPC is spawned under _npcParent and faded in once it has loaded. Confirm starts a login check,
 * Yes opens the settings and account-management popups, and No only closes.
 */
namespace Questland
{
    using Tornelia.Stone;
    using Tornelia.Stone.Extensions;
    using UnityEngine;

    public class QLGameCenterPopup : GenericPopupBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI _textTitle = null;
        [SerializeField] private TMPro.TextMeshProUGUI _textInfo = null;
        
        [SerializeField] private GameObject _buttonConfrim = null;
        [SerializeField] private GameObject _buttonYes = null;
        [SerializeField] private GameObject _buttonNo = null;
        
        [SerializeField] private Transform _npcParent = null;
        [SerializeField] private CanvasGroup _npcCanvas = null;
        
        [Header("Platform Specifics")]
        [SerializeField] private GameObject _googlePlayGamesLogo = null;
        [SerializeField] private GameObject _gameCenterLogo = null;

        private NpcCharacter _spawnedNPC = null;
        private bool _isLogged = false;

        public override TweenBase Show(object parameter)
        {
            // Read once per Show, so a sign-in that finishes while the popup is open does not
            // change it until the next Show; UpdateLocalization also reuses this cached value.
            _isLogged = Social.localUser.authenticated;
            
            SetText();
            SetButtons();
            SetNPC(ResourceLoader.LoadNPCPrefab());
            SetCorrectLogo();
            
            return ShowAnimation();
        }
        
        protected override void UpdateLocalization()
        {
            if (this.Destroyed()) return;

            SetText();
        }

        private void SetText()
        {
            // The Windows editor takes the Play Games wording, so editor testing shows the Android
            // texts.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
            {
                _textTitle.text = Lexicon.GetByTextTag("T_PLAY_GAMES_LOGIN");
                _textInfo.text = _isLogged ? Lexicon.GetByTextTag("T_PLAY_GAMES_ASSIGN_HERO", GameMaster.Hero.Data.Name) : Lexicon.GetByTextTag("T_PLAY_GAMES_PLEASE_LOG_IN");
                return;
            }

            _textTitle.text = Lexicon.GetByTextTag("T_GAME_CENTER_LOGIN");
            _textInfo.text = _isLogged ? Lexicon.GetByTextTag("T_GAME_CENTER_ASSIGN_HERO", GameMaster.Hero.Data.Name) : Lexicon.GetByTextTag("T_GAME_CENTER_PLEASE_LOG_IN");
        }
        
        private void SetButtons()
        {
            // Confirm is shown only while signed out and Yes/No only while signed in, so exactly
            // one set is visible.
            _buttonConfrim.SetActive(!_isLogged);
            _buttonYes.SetActive(_isLogged);
            _buttonNo.SetActive(_isLogged);
        }

        private void SetCorrectLogo()
        {
            // Only the iPhone player counts as iOS here; every other platform, editors included,
            // gets the Play Games logo.
            bool isIOS = Application.platform == RuntimePlatform.IPhonePlayer;

            _gameCenterLogo.ChangeActive(isIOS);
            _googlePlayGamesLogo.ChangeActive(!isIOS);
        }

        private void SetNPC(GameObject prefab)
        {
            // The NPC is spawned once per popup instance, and later calls to Show keep the
            // existing one.
            if (_spawnedNPC != null)
                return;

            if (prefab == null)
            {
                Log.Message(MessageType.Warning, "npc prefab is null");
                return;
            }
            
            GameObject spawnedNPC = Instantiate(prefab, _npcParent);

            if (spawnedNPC == null)
            {
                Log.Message(MessageType.Warning, "cant instantiate npc");
                return;
            }

            // Resets the local transform so the NPC sits at the parent's origin whatever transform
            // the prefab was saved with.
            spawnedNPC.transform.localEulerAngles = Vector3.zero;
            spawnedNPC.transform.localPosition = Vector3.zero;
            spawnedNPC.transform.localScale = Vector3.one;
			
            _spawnedNPC = spawnedNPC.GetComponent<NpcCharacter>();

            if (_spawnedNPC == null)
            {
                Log.Message(MessageType.Warning, "can't get npc character component from loaded npc");
                return;
            }

            // The callback runs after loading, by which time the popup may be destroyed, hence the
            // guard.
            _spawnedNPC.LoadNpc(NPCType.Tara, () =>
            {
                if (this.Destroyed()) return;
                
                _npcCanvas.alpha = 0f;
                // Fades from 0 to 1 over one second in unscaled time, so it still plays when the
                // game's time scale is zero.
                new TweenCanvasGroupAlpha(_npcCanvas, 0f, 1f)
                {
                    Creator = this,
                    Time = 1f,
                    UnscaledTime = true,
                    Easing = { Method = EasingType.EaseInOut, TimeRate = 4f }
                
                }.Play();

                // The expression is applied two frames later, in a job created with this popup as
                // its owner.
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
                {
                    _spawnedNPC.SetExpression("[suprised]");
                }, this));
            }
            );
            
            // These run straight after the LoadNpc call rather than inside its callback.
            _spawnedNPC.SetNPCColor(true);
            _spawnedNPC.SetScale(1f,1f);
        }

        public void OnClickConfirm()
        {
            CloseSelf();

            if (!_isLogged)
            {
                SocialLogin.Check(true);
            }
        }

        public void OnClickYes()
        {
            CloseSelf();
            
            // Hides the FeatureUnlock popup first, then opens Settings with Account Management
            // after it.
            PopupManager.Instance.HidePopup(PopupType.FeatureUnlock);

            PopupManager.Instance.ShowPopup(PopupType.SetttingsPopup);
            PopupManager.Instance.ShowPopup(PopupType.AccountManagement);
        }

        public void OnClickNo()
        {
            CloseSelf();
        }
    }
}
