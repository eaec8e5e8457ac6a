/*
 * Shows one perk's text in a label and passes the same text to a height fitter. Both overloads
 * write to whichever of the two is assigned.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    public class SinglePerkSlotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _text;
        [SerializeField]
        private TMPLayoutHeightFitter _heightFitter;
        private Perk _perk;

        public void SetPerk(Perk perk, int level)
        {
            this._perk = perk;
            // A null perk gives an empty string; otherwise the perk's text for the given level is
            // used.
            string text = this._perk != null ? this._perk.TextToShow(level) : string.Empty;
            if (this._text)
                this._text.text = text;
            if (!this._heightFitter)
                return;
            this._heightFitter.SetText(text, false);
        }

        public void SetPerk(string text)
        {
            if (this._text)
                this._text.text = text;
            if (!this._heightFitter)
                return;
            this._heightFitter.SetText(text, false);
        }
    }
}
