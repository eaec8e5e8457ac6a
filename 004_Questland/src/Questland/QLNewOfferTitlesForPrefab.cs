/*
 * Assigns two caller-supplied strings to two serialized TextMeshPro text fields in one call.
 */
using UnityEngine;
using TMPro;

namespace Questland
{
    public class QLNewOfferTitlesForPrefab : ExtendedMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _Title1;
        [SerializeField]
        private TextMeshProUGUI _Title2;

        public void SetTitles(string title1, string title2)
        {
            _Title1.text = title1;
            _Title2.text = title2;
        }
    }
}
