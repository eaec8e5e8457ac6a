/*
 * Exposes an inspector-assigned level text and image to code that fills an item icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemIconElementLevel : QLItemIconElement
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Image _image;
        
        public TextMeshProUGUI TextComponent => _text;

        public Image ImageComponent => _image;
    }
}
