/*
 * Wraps one league button, exposing its Button and letting callers set its label text, label
 * colour and image.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class GuildRankingLeagueSelectionButton : MonoBehaviour
    {
        [SerializeField]
        private Button _button;

        [SerializeField]
        private TextMeshProUGUI _label;

        [SerializeField]
        private Image _image;
        
        public Button Button => _button;

        public void SetText(string text)
        {
            _label.text = text;
        }

        public void SetImage(Sprite image)
        {
            _image.sprite = image;
        }

        public void SetLabelColor(Color color)
        {
            _label.color = color;
        }
    }
}
