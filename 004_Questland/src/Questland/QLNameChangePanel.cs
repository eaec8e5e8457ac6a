/*
 * Lets the player choose a new hero name. Input is uppercased and validated on every change, and
 * the change button sends a name check to the server before sending the actual change request.
 * OnClickChange starts blocking the Loading input group, and every exit from the check callback,
 * or the return of the change request, ends it; the change request's return then closes the panel
 * and runs onClose. If the name is taken, an alert is shown, and when proposals exist a generate
 * button cycles through proposed nicknames. Update blinks a caret in the placeholder while the
 * field is focused.
 */
namespace Questland
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Tornelia.Stone.Extensions;
    using Tornelia.Stone.Network;
    using System;

    public class QLNameChangePanel : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField _inputName;
        [SerializeField]
        private TextMeshProUGUI _inputPlaceholder;
        [SerializeField]
        private TextMeshProUGUI _textHeroName;
        [SerializeField]
        private TextMeshProUGUI _textRulesList;
        [SerializeField]
        private TextMeshProUGUI _textRulesLink;
        [SerializeField]
        private QLButtonLoader _buttonChange;
        [SerializeField]
        private QLButtonLoader _generateNameButton;
        
        /// <summary>
        /// Set by Show and cleared by the first Close, so the callback runs at most once per Show.
        /// </summary>
        private Action _onClose;
        /// <summary>
        /// Whether "|" is currently appended to the placeholder, so the text is rewritten only when
        /// that changes.
        /// </summary>
        private bool _carretSet = false;

        /// <summary>
        /// The last name submitted, rechecked by GenerateNick once the proposals run out.
        /// </summary>
        private string _originalNick;

        private void Start()
        {
            if (_generateNameButton != null)
            {
                // The generate button stays hidden until a submitted name turns out to be in use.
                _generateNameButton.gameObject.SetActive(false);
            }
            this._inputName.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<string>(OnInputChanged));
        }

        public void Show(Action onClose)
        {
            this._onClose = onClose;
            gameObject.SetActive(true);
            // The change button starts disabled until the input becomes a valid name.
            SetChangeButton(false);
            SetText();

            RegionType region = GameplaySettings.Region.Get();
            // The Asia region allows any characters; other regions accept alphanumeric input only.
            _inputName.contentType = (region == RegionType.Asia) ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Alphanumeric;
        }

        public void Close()
        {
            // Returns when the object is destroyed or no callback is pending, such as on a second
            // Close; CloseSelf is then skipped too.
            if (this == null || this.Destroyed() || _onClose == null)
            {
                return;
            }

            _onClose();
            _onClose = null;

            CloseSelf();
        }

        public void CloseSelf()
        {
            this._inputName.text = string.Empty;
            gameObject.SetActive(false);
        }

        private void SetText()
        {
            _textHeroName.text = Lexicon.GetByTextTag("I_MANAGE_HERO_NAME_CURRENT_NAME", GameMaster.Hero.Stats.Name);
            _textRulesList.text = Lexicon.GetByTextTag("I_BARBER_SHOP_NAME_RULES");
            _textRulesLink.text = StringFormatter.ConvertTagsFromNguiToUui(Lexicon.GetByTextTag("I_BARBER_SHOP_RULES_OF_NAMING"));
        }

        void OnInputChanged(string text)
        {
            // Validity is checked on the text as typed, before it is uppercased.
            bool valid = QLBarberShopPanelBehaviour.IsHeroNameValid(text);

            this._inputName.text = this._inputName.text.ToUpper();
            SetChangeButton(valid);
        }

        void SetChangeButton(bool enable)
        {
            _buttonChange.IsEnabled = enable;
        }

        void SetButtons(bool active)
        {
            _buttonChange.IsEnabled = active;
            _generateNameButton.IsEnabled = active;
        }

        void SendChangeNameRequest()
        {
            GameMaster.Network.SendRequest(new UserChangeNameRequest(_inputName.text), (UserChangeNameRequest request) => 
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
                Close();
            });
        }

        void Update()
        {
            bool carretEmpty = string.IsNullOrEmpty(_inputName.text);
            bool isFocused = _inputName.isFocused;

            string carretString = carretEmpty ? Lexicon.GetByTextTag("I_BARBER_SHOP_TYPE_YOUR_NAME") : string.Empty;

            // The rounded value changes every third of a second: at time 0.5 or 0.7 it is 2 (even,
            // caret shown if focused), and at 0.9 it is 3 (odd, caret removed).
            if (Mathf.RoundToInt(Time.time * 3.0f) % 2 == 1)
            {
                if (_carretSet)
                {
                    _inputPlaceholder.text = carretString;
                    _carretSet = false;
                }
            }
            else
            {
                if (!_carretSet) 
                {
                    // The caret is added only while focused; it is removed on the odd phase
                    // whether or not the field is focused.
                    if (isFocused)
                    {
                        _inputPlaceholder.text = carretString + "|";
                        _carretSet = true;
                    }
                }
            }
        }

        public void OnClickChange()
        {
            if (_generateNameButton != null)
            {
                _generateNameButton.IsEnabled = false;
            }

            // An invalid name returns with the generate button already disabled and no request
            // sent.
            if (!QLBarberShopPanelBehaviour.IsHeroNameValid(_inputName.text))
                return;

            _originalNick = _inputName.text;
            // Disabled while the check is in flight; the callback re-enables it.
            SetChangeButton(false);

            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new UserCheckNameRequest(_inputName.text), (UserCheckNameRequest request) => 
            {
                // If the panel was destroyed while waiting, only the input block is released.
                if (this == null || this.Destroyed())
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    return;
                }

                SetChangeButton(true);
                if (!request.IsSucces())
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    return;
                }

                // The taken-name result comes from the static
                // QLBarberShopPanelBehaviour.NameInUse, not from the request object.
                if (QLBarberShopPanelBehaviour.NameInUse)
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    AlertManager.Instance.ShowUntranslatedAlert(
                        QLBarberShopPanelBehaviour.NameError);

                    //dynamic nick propositions
                    ProposedNicks ngNicksService = Di.Resolve<ProposedNicks>();
                    if (ngNicksService.HasAnyNicksToPropose() && _generateNameButton != null)
                    {
                        _generateNameButton.gameObject.SetActive(true);
                        _generateNameButton.IsEnabled = true;
                    }

                    return;
                }

                // Blocking stays on until the change request's callback ends it.
                SendChangeNameRequest();
            });
        }

        public void GenerateNick()
        {
            ProposedNicks nicks = Di.Resolve<ProposedNicks>();
            string nextNick = nicks.GetNextProposedNick();
            // Both buttons are disabled while the original name is rechecked. On success, the
            // proposal index is reset and the first proposal is loaded; on failure, the list and
            // the input are left unchanged.
            if (nextNick == null)
            {
                //after cycling through all the nicks we set to original nick to secure that particular name is available
                SetButtons(false);
                GameMaster.Network.SendRequest(new UserCheckNameRequest(_originalNick), (UserCheckNameRequest request) => {
                    // Only the null check is made here, unlike the Destroyed check in
                    // OnClickChange.
                    if (this == null)
                        return;

                    SetButtons(true);
                    if (request.IsSucces())
                    {
                        nicks.ResetLastNickIndex();
                        nextNick = nicks.GetNextProposedNick();
                        if (!String.IsNullOrEmpty(nextNick))
                            _inputName.text = nextNick;
                    }
                });
            }
            else
            {
                // A non-null but empty proposal leaves the input unchanged.
                if (!String.IsNullOrEmpty(nextNick))
                    _inputName.text = nextNick;
            }
        }

        public void OnClickRules()
        {
            PopupManager.Instance.ShowPopup(PopupType.NameingRules);
        }
    }
}
