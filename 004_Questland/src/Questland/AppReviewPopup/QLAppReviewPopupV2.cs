using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland.AppReviewPopup
{
    public class QLAppReviewPopupV2: GenericPopupBehaviour
    {

        #region Const

        private const string APPSTORE_URI = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID";

        #endregion

        #region Fields

        [Header("Main panel")]
        [SerializeField] private GameObject _mainPanel;
        [SerializeField] private CanvasGroup _npcCanvasGroup;
        [SerializeField] private Transform _npcTaraParent;
        [SerializeField] private Transform _npcWeaselParent;
        [Header("Input panel")]
        [SerializeField] private GameObject _inputPanel;
        [SerializeField] private Transform _npcTaraSecondParent;
        [SerializeField] private Transform _npcWeaselSecondParent;
        [SerializeField] private TMP_InputField _inputMessage;
        [SerializeField] private TMP_InputField _inputEmail;
        [SerializeField] private QLButtonLoader _buttonSend;

        [Header("ExitButton")]
        [SerializeField] private GameObject _exitButton;
        
        [Header("Button place Swap")]
        [SerializeField] private RectTransform _rectWithButtonToSwap;

        private GameObject _npcTaraObj;
        private GameObject _npcWeaselObj;

        private NpcCharacter _npcTara;
        private NpcCharacter _npcWeasel;

        private TweenBase _npcAnimation;

        #endregion
        public override TweenBase Show(object parameter)
        {
            _exitButton.ChangeActive(GameMaster.Flags.IsNewRatePopupHaveEnabledXButton);
            _inputMessage.onValueChanged.AddListener(OnInputChanged);
            Show();
            return this.ShowAnimation();
        }

        private void Show()
        {
            CrossRegionSettings.AppReviewPopupShowed.Set(true);
            LoadNPC(NPCType.Tara, ref _npcTaraObj, ref _npcTara, NPC.ExpressionType.Happy, _npcTaraParent);
            LoadNPC(NPCType.Weasel, ref _npcWeaselObj, ref _npcWeasel, NPC.ExpressionType.Happy, _npcWeaselParent);
            ClearInputs();
            ShowInputPanel(false);
            _buttonSend.IsEnabled = false;
            SetupButtonPosition();
        }

        private void SetupButtonPosition()
        {
            if (GameMaster.World.AppReview.IsButtonOnLeftSide())
            {
                _rectWithButtonToSwap.SetAsFirstSibling();
            }
            else
            {
                _rectWithButtonToSwap.SetAsLastSibling();
            }
        }

        public override TweenBase Hide()
        {
            _inputMessage.onValueChanged.RemoveListener(OnInputChanged);
            RemoveNPC();
            return this.HideAnimation();
        }

        #region CallFromObejct
        public void OnClickSend()
        {
            if (string.IsNullOrEmpty(_inputMessage.text))
                return;
            GameMaster.Network.SendRequest(new UserFeedbackRequest(_inputMessage.text, _inputEmail.text));
            CloseSelf();
        }

        public void OnClickRate()
        {
            GameMaster.World.AppReview.OnClickRateApp();
            GoToStore();
            CloseSelf();
        }

        public void OnClickNoRate()
        {
            GameMaster.World.AppReview.OnClickDontRateApp();
            ShowInputPanel(true);
        }
        public void OnClickNoThanksButton()
        {
            CloseSelf();
        }

        public void OnClickExitButton()
        {
            GameMaster.World.AppReview.OnClickExitButton();
            CloseSelf();
        }
        #endregion

        protected override void OnDisable()
        {
            if (!GameMaster.IsInstanceCreated())
                return;

            if (enabled)
            {
                TweensManager.RemoveAllAnimationsByCreator(this);
            }
            base.OnDisable();
        }
        #region NPC

        private void LoadNPC(NPCType type, ref GameObject cachedObject, ref NpcCharacter cachedComponent, NPC.ExpressionType expression, Transform parent)
        {
            if (_npcTaraObj != null && _npcWeaselObj != null)
            {
                OnNPCLoaded();
                return;
            }

            GameObject prefab = ResourceLoader.LoadNPCPrefab();
            if (prefab == null)
            {
                Log.Message(MessageType.Warning, "npc prefab is null");
                return;
            }

            GameObject obj = Instantiate(prefab, parent);
            if (obj == null)
            {
                Log.Message(MessageType.Warning, "cant instantiate npc");
                return;
            }

            obj.transform.localEulerAngles = Vector3.zero;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            cachedObject = obj;

            NpcCharacter npc = obj.GetComponent<NpcCharacter>();
            if (npc == null)
            {
                Log.Message(MessageType.Warning, "can't get npc character component from loaded npc");
                return;
            }

            cachedComponent = npc;
            npc.LoadNpc(type, OnNPCLoaded);
            npc.SetNPCColor(true);
            npc.SetScale(1, 1);
            npc.SetExpression(NPC.GetExpressionString(expression));
			npc.SetQuestScale();
        }

        private void OnNPCLoaded()
        {
            if (_npcTaraObj == null || _npcWeaselObj == null)
                return;

            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, AnimateNPC, this));
        }

        private void AnimateNPC()
        {
            if (_npcAnimation != null && _npcAnimation.IsPlaying())
            {
                _npcAnimation.Stop();
            }

            _npcAnimation = new TweenCanvasGroupAlpha(_npcCanvasGroup, 0, 1)
            {
                Creator = this,
                Time = 0.5f,
                UnscaledTime = true,
                Easing = { Method = EasingType.EaseOut, TimeRate = 4 },
            };

            _npcAnimation.Play();
        }

        private void RemoveNPC()
        {
            if (_npcTaraObj != null)
                Destroy(_npcTaraObj);
            
            if (_npcWeaselObj != null)
                Destroy(_npcWeaselObj);
        }
        #endregion

        private void ShowInputPanel(bool show)
        {
            _mainPanel.ChangeActive(!show);
            _inputPanel.ChangeActive(show);
            if (!show)
                ClearInputs();
            SetupNpcs(show);
        }

        private void SetupNpcs(bool isOnInputPanel)
        {
            if(_npcTara == null || _npcWeasel == null)
                return;

            _npcTaraObj.transform.SetParent(isOnInputPanel ? _npcTaraSecondParent: _npcTaraParent);
            _npcWeaselObj.transform.SetParent(isOnInputPanel ? _npcWeaselSecondParent : _npcWeaselParent);
            _npcTaraObj.transform.localPosition = Vector3.zero;
            _npcWeaselObj.transform.localPosition = Vector3.zero;
            _npcTara.SetExpression(isOnInputPanel ? NPC.GetExpressionString(NPC.ExpressionType.Surprised) : NPC.GetExpressionString(NPC.ExpressionType.Happy));
            _npcWeasel.SetExpression(isOnInputPanel ? NPC.GetExpressionString(NPC.ExpressionType.Surprised) : NPC.GetExpressionString(NPC.ExpressionType.Happy));
        }

        private void ClearInputs()
        {
            _inputEmail.text = string.Empty;
            _inputMessage.text = string.Empty;
        }

        private void OnInputChanged(string s)
        {
            _buttonSend.IsEnabled = (!string.IsNullOrEmpty(s) && s.Length > 3);
        }

        private void GoToStore()
        {
            #if UNITY_ANDROID && !UNITY_EDITOR
                OpenURL("market://details?id=YOUR_PACKAGE_NAME");
            #elif UNITY_IOS && !UNITY_EDITOR
                OpenURL(APPSTORE_URI);
            #else
                GLog.Info("App Store link not yet implemented");
            #endif
        }

        private void OpenURL(string url)
        {
            GLog.Info("Opening URL: " + url);
            Application.OpenURL(url);
        }
    }
}
