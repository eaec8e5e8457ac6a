/*
 * Shows a confirmation popup after a monthly card purchase, with a title, a message and an OK
 * button that closes it. The texts come from text tags and are refreshed whenever the localization
 * changes.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLMonthlyCardBoughtPopupBehaviour : GenericPopupBehaviour
    {
        
        #region Const

        private const string TAG_T_MONTHLY_CARD_BOUGHT = "T_MONTHLY_CARD_BOUGHT";
        private const string TAG_I_MONTHLY_CARD_BOUGHT_MESSAGE = "I_MONTHLY_CARD_BOUGHT_MESSAGE";
        private const string TAG_B_OK = "B_OK";

        #endregion

        #region Fields

        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _message;
        [SerializeField] private QLButtonLoader _buttonOk;

        #endregion

        #region View

        public void OnButtonOk()
        {
            CloseSelf();
        }

        #endregion

        #region Life cycle

        protected override void Awake()
        {
            // The listener is registered before base.Awake so that LocalizationChanged events
            // reach UpdateLocalization.
            ListenToEvents(GameEventType.LocalizationChanged);

            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _title.text = Lexicon.GetByTextTag(TAG_T_MONTHLY_CARD_BOUGHT);
            _message.text = Lexicon.GetByTextTag(TAG_I_MONTHLY_CARD_BOUGHT_MESSAGE);
            // The OK label has its tags converted to the format used by this UI and is upper-cased
            // with invariant culture rules.
            _buttonOk.UpdateContent(StringFormatter.ConvertTagsFromNguiToUui(Lexicon.GetByTextTag(TAG_B_OK)).ToUpperInvariant());
            
            base.UpdateLocalization();
        }

        #endregion

    }
}
